// Stand-in for System.Management's WMI objects, which Mono doesn't implement on Linux:
// Win32_Service.Name='...' with its ChangeStartMode method, kept in services.txt.
using System.ServiceProcess;

namespace System.Management {

    public class ManagementPath {
        public ManagementPath(string path) {
            Path = path;
        }
        public string Path { get; private set; }
    }

    public class ManagementObject : IDisposable {
        readonly string serviceName;

        public ManagementObject(ManagementPath path) {
            serviceName = path.Path.Split('\'')[1];
        }
        public object InvokeMethod(string methodName, object[] args) {
            if (methodName != "ChangeStartMode")
                throw new NotImplementedException(methodName);
            ServiceTable.Write(serviceName, ServiceTable.Read(serviceName)[1], (string)args[0]);
            return 0;
        }
        public void Dispose() {
        }
    }
}
