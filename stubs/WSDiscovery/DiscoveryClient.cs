// Stand-in for the WS-Discovery client of System.ServiceModel.Discovery, whose Mono build
// drops the devices' unicast answers: the members WSdiscoveryMIX calls. FindAsync sends a
// WS-Discovery (April 2005) Probe over UDP to WSD_PROBE_ENDPOINT (host:port, by default
// 127.0.0.1:3702) and raises FindProgressChanged for each ProbeMatch until the duration is over.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;

namespace System.ServiceModel.Discovery {

    /// <summary>
    /// Only the April 2005 version exists here; the real class also offers WSDiscovery11 and
    /// WSDiscoveryCD1.
    /// </summary>
    public class DiscoveryVersion {
        public static readonly DiscoveryVersion WSDiscoveryApril2005 = new DiscoveryVersion();
        internal const string Soap = "http://www.w3.org/2003/05/soap-envelope";
        internal const string Addressing = "http://schemas.xmlsoap.org/ws/2004/08/addressing";
        internal const string Namespace = "http://schemas.xmlsoap.org/ws/2005/04/discovery";
    }

    public class UdpDiscoveryEndpoint {
        internal readonly IPEndPoint ProbeEndpoint;

        public UdpDiscoveryEndpoint(DiscoveryVersion discoveryVersion) {
            string[] hostPort = (Environment.GetEnvironmentVariable("WSD_PROBE_ENDPOINT") ?? "127.0.0.1:3702").Split(':');
            ProbeEndpoint = new IPEndPoint(IPAddress.Parse(hostPort[0]), int.Parse(hostPort[1]));
        }
    }

    public class FindCriteria {
        public FindCriteria() {
            ContractTypeNames = new Collection<XmlQualifiedName>();
            Duration = TimeSpan.FromSeconds(20);
        }
        public Collection<XmlQualifiedName> ContractTypeNames { get; private set; }
        public TimeSpan Duration { get; set; }
    }

    public class EndpointDiscoveryMetadata {
        public EndpointDiscoveryMetadata() {
            ListenUris = new Collection<Uri>();
            Scopes = new Collection<Uri>();
        }
        public EndpointAddress Address { get; set; }
        public Collection<Uri> ListenUris { get; private set; }
        public Collection<Uri> Scopes { get; private set; }
    }

    public class FindProgressChangedEventArgs : EventArgs {
        internal FindProgressChangedEventArgs(EndpointDiscoveryMetadata metadata) {
            EndpointDiscoveryMetadata = metadata;
        }
        public EndpointDiscoveryMetadata EndpointDiscoveryMetadata { get; private set; }
    }

    public class FindCompletedEventArgs : AsyncCompletedEventArgs {
        /// <summary>
        /// Cancelled is always false and UserState always null here, as this stub offers no
        /// CancelAsync, unlike the real DiscoveryClient.
        /// </summary>
        internal FindCompletedEventArgs(Exception error) : base(error, false, null) {
        }
    }

    public class DiscoveryChannel {
        public CommunicationState State { get; internal set; }
    }

    public class DiscoveryClient {
        readonly UdpDiscoveryEndpoint endpoint;
        readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Any, 0));

        public event EventHandler<FindProgressChangedEventArgs> FindProgressChanged;
        public event EventHandler<FindCompletedEventArgs> FindCompleted;

        public DiscoveryClient(UdpDiscoveryEndpoint discoveryEndpoint) {
            endpoint = discoveryEndpoint;
            InnerChannel = new DiscoveryChannel();
            InnerChannel.State = CommunicationState.Opened;
        }
        public DiscoveryChannel InnerChannel { get; private set; }

        public void FindAsync(FindCriteria criteria) {
            string messageId = "urn:uuid:" + Guid.NewGuid();
            StringBuilder types = new StringBuilder(), prefixes = new StringBuilder();
            for (int i = 0; i < criteria.ContractTypeNames.Count; i++) {
                prefixes.Append(" xmlns:dp" + i + "=\"" + criteria.ContractTypeNames[i].Namespace + "\"");
                types.Append((i > 0 ? " dp" : "dp") + i + ":" + criteria.ContractTypeNames[i].Name);
            }
            string probe = "<s:Envelope xmlns:s=\"" + DiscoveryVersion.Soap + "\" xmlns:a=\"" + DiscoveryVersion.Addressing + "\" xmlns:d=\"" + DiscoveryVersion.Namespace + "\">"
                + "<s:Header><a:Action>" + DiscoveryVersion.Namespace + "/Probe</a:Action><a:MessageID>" + messageId + "</a:MessageID>"
                + "<a:To>urn:schemas-xmlsoap-org:ws:2005:04:discovery</a:To></s:Header>"
                + "<s:Body><d:Probe><d:Types" + prefixes + ">" + types + "</d:Types></d:Probe></s:Body></s:Envelope>";
            byte[] datagram = Encoding.UTF8.GetBytes(probe);
            udp.Send(datagram, datagram.Length, endpoint.ProbeEndpoint);
            Thread receiver = new Thread(() => Receive(messageId, DateTime.Now + criteria.Duration));
            receiver.IsBackground = true;
            receiver.Start();
        }

        void Receive(string messageId, DateTime end) {
            Exception error = null;
            try {
                for (TimeSpan left = end - DateTime.Now; left > TimeSpan.Zero; left = end - DateTime.Now) {
                    udp.Client.ReceiveTimeout = Math.Max(1, (int)left.TotalMilliseconds);
                    IPEndPoint sender = null;
                    byte[] datagram;
                    try {
                        datagram = udp.Receive(ref sender);
                    }
                    catch (SocketException ex) {
                        if (ex.SocketErrorCode == SocketError.TimedOut)
                            break;
                        throw;
                    }
                    OnProbeMatches(Encoding.UTF8.GetString(datagram), messageId);
                }
            }
            catch (Exception ex) {
                error = ex;
            }
            if (FindCompleted != null)
                FindCompleted(this, new FindCompletedEventArgs(error));
        }

        void OnProbeMatches(string message, string messageId) {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(message);
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("a", DiscoveryVersion.Addressing);
            ns.AddNamespace("d", DiscoveryVersion.Namespace);
            XmlNode relatesTo = doc.SelectSingleNode("//a:RelatesTo", ns);
            if (relatesTo == null || relatesTo.InnerText.Trim() != messageId)
                return;
            foreach (XmlNode match in doc.SelectNodes("//d:ProbeMatches/d:ProbeMatch", ns)) {
                EndpointDiscoveryMetadata metadata = new EndpointDiscoveryMetadata();
                metadata.Address = new EndpointAddress(match.SelectSingleNode("a:EndpointReference/a:Address", ns).InnerText.Trim());
                foreach (string uri in Words(match.SelectSingleNode("d:XAddrs", ns)))
                    metadata.ListenUris.Add(new Uri(uri));
                foreach (string uri in Words(match.SelectSingleNode("d:Scopes", ns)))
                    metadata.Scopes.Add(new Uri(uri));
                if (FindProgressChanged != null)
                    FindProgressChanged(this, new FindProgressChangedEventArgs(metadata));
            }
        }

        static string[] Words(XmlNode node) {
            return node == null ? new string[0] : node.InnerText.Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public void Close() {
            InnerChannel.State = CommunicationState.Closed;
            udp.Close();
        }
    }
}
