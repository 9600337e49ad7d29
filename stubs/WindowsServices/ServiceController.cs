// Stand-in for System.ServiceProcess.ServiceController (the Windows service manager),
// which Mono doesn't implement on Linux; the services live in services.txt.
using System.Threading;

namespace System.ServiceProcess {

    public enum ServiceControllerStatus {
        Stopped = 1, StartPending, StopPending, Running, ContinuePending, PausePending, Paused
    }

    public class ServiceController : IDisposable {
        readonly string serviceName;

        public ServiceController(string name) {
            serviceName = name;
        }
        public ServiceControllerStatus Status {
            get { return (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), ServiceTable.Read(serviceName)[1]); }
        }
        public void Start() {
            ServiceTable.Write(serviceName, ServiceControllerStatus.Running.ToString(), ServiceTable.Read(serviceName)[2]);
        }
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout) {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus) {
                if (DateTime.Now > end)
                    throw new TimeoutException();
                Thread.Sleep(100);
            }
        }
        public void Dispose() {
        }
    }
}
