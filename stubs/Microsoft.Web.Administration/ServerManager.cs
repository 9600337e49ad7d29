// Stand-in for Microsoft.Web.Administration, the configuration API of IIS, which no
// registry serves: only the members IIServerManagerTest calls, working on the XML of
// applicationHost.config in the working directory.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;

namespace Microsoft.Web.Administration {

    public class ServerManager : IDisposable {
        const string FileName = "applicationHost.config";
        readonly XmlDocument doc = new XmlDocument();

        public ServerManager() {
            if (File.Exists(FileName))
                doc.Load(FileName);
            else
                doc.LoadXml("<configuration/>");
        }
        public Configuration GetApplicationHostConfiguration() {
            return new Configuration(doc.DocumentElement);
        }
        public void CommitChanges() {
            doc.Save(FileName);
        }
        /// <summary>
        /// Dispose does nothing here, whereas the real ServerManager releases the configuration
        /// system it holds.
        /// </summary>
        public void Dispose() {
        }
    }

    public class Configuration {
        readonly XmlElement root;

        internal Configuration(XmlElement root) {
            this.root = root;
        }
        public ConfigurationSection GetSection(string sectionPath) {
            return new ConfigurationSection(Child(root, sectionPath));
        }
        public ConfigurationSection GetSection(string sectionPath, string locationPath) {
            XmlElement location = root.SelectSingleNode("location[@path='" + locationPath + "']") as XmlElement;
            if (location == null) {
                location = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement("location"));
                location.SetAttribute("path", locationPath);
            }
            return new ConfigurationSection(Child(location, sectionPath));
        }
        internal static XmlElement Child(XmlElement parent, string path) {
            foreach (string name in path.Split('/')) {
                XmlElement child = parent[name];
                parent = child ?? (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));
            }
            return parent;
        }
    }

    public class ConfigurationElement {
        internal readonly XmlElement xml;

        internal ConfigurationElement(XmlElement xml) {
            this.xml = xml;
        }
        public object this[string attributeName] {
            get { return GetAttributeValue(attributeName); }
            set { SetAttributeValue(attributeName, value); }
        }
        /// <summary>
        /// Every value comes back as the stored string, or null when the attribute is absent; the
        /// real class returns values typed by the IIS schema, such as bool or long, and gives the
        /// schema default for an unset attribute.
        /// </summary>
        public object GetAttributeValue(string attributeName) {
            return xml.HasAttribute(attributeName) ? xml.GetAttribute(attributeName) : null;
        }
        public void SetAttributeValue(string attributeName, object value) {
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            bool flag;
            if (bool.TryParse(text, out flag))
                text = flag ? "true" : "false";
            xml.SetAttribute(attributeName, text);
        }
        public ConfigurationAttribute GetAttribute(string attributeName) {
            return new ConfigurationAttribute(attributeName, GetAttributeValue(attributeName));
        }
        public ConfigurationElement GetChildElement(string elementName) {
            return new ConfigurationElement(Configuration.Child(xml, elementName));
        }
        public ConfigurationElementCollection GetCollection() {
            return new ConfigurationElementCollection(xml);
        }
        public ConfigurationElementCollection GetCollection(string collectionName) {
            return new ConfigurationElementCollection(Configuration.Child(xml, collectionName));
        }
    }

    public class ConfigurationSection : ConfigurationElement {
        internal ConfigurationSection(XmlElement xml) : base(xml) {
        }
    }

    public class ConfigurationElementCollection : ConfigurationElement, IEnumerable {
        internal ConfigurationElementCollection(XmlElement xml) : base(xml) {
        }
        public int Count {
            get { return xml.SelectNodes("*").Count; }
        }
        public void Clear() {
            foreach (XmlNode child in xml.SelectNodes("*"))
                xml.RemoveChild(child);
        }
        /// <summary>
        /// The tag is fixed to add here, while the real class takes the add element name that the
        /// schema declares for the collection.
        /// </summary>
        public ConfigurationElement CreateElement() {
            return CreateElement("add");
        }
        public ConfigurationElement CreateElement(string elementTagName) {
            return new ConfigurationElement(xml.OwnerDocument.CreateElement(elementTagName));
        }
        public ConfigurationElement Add(ConfigurationElement element) {
            xml.AppendChild(element.xml);
            return element;
        }
        public IEnumerator GetEnumerator() {
            foreach (XmlElement child in xml.SelectNodes("*"))
                yield return new ConfigurationElement(child);
        }
    }

    public class ConfigurationAttribute {
        public ConfigurationAttribute(string name, object value) {
            Name = name;
            Value = value;
        }
        public string Name { get; private set; }
        public object Value { get; private set; }
    }
}
