// STAND-IN for the Windows service manager (System.ServiceProcess.ServiceController), which Mono
// does not implement. A service exists when a file named after it is in the folder given by
// SERVICES_DIR (default: <temp>/services); each line of that file is a state the service went
// through, the last one being the current state. Start and Stop append the new state at once.
namespace System.ServiceProcess;

public enum ServiceControllerStatus {
    Stopped = 1,
    StartPending = 2,
    StopPending = 3,
    Running = 4,
    ContinuePending = 5,
    PausePending = 6,
    Paused = 7
}

public class ServiceController : IDisposable {

    private readonly string m_sStateFile;

    public ServiceController(string sServiceName) {
        string sFolder = Environment.GetEnvironmentVariable("SERVICES_DIR");
        if (string.IsNullOrEmpty(sFolder)) { sFolder = Path.Combine(Path.GetTempPath(), "services"); }
        m_sStateFile = Path.Combine(sFolder, sServiceName);
        ServiceName = sServiceName;
    }

    public string ServiceName { get; }

    public ServiceControllerStatus Status {
        get {
            if (!File.Exists(m_sStateFile)) {
                throw new InvalidOperationException("Service " + ServiceName + " was not found on computer '.'.");
            }
            string sLast = File.ReadAllLines(m_sStateFile).LastOrDefault(s => s.Trim().Length > 0);
            return sLast == null ? ServiceControllerStatus.Stopped : (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), sLast.Trim());
        }
    }

    public void Stop() {
        SetStatus(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);
    }

    public void Start() {
        SetStatus(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);
    }

    public void WaitForStatus(ServiceControllerStatus eDesiredStatus, TimeSpan oTimeout) {
        DateTime dtEnd = DateTime.UtcNow + oTimeout;
        while (Status != eDesiredStatus) {
            if (DateTime.UtcNow >= dtEnd) {
                throw new TimeoutException("Time out has expired and the operation has not been completed.");
            }
            Thread.Sleep(100);
        }
    }

    public void Dispose() { }

    private void SetStatus(ServiceControllerStatus eFrom, ServiceControllerStatus eTo) {
        if (Status != eFrom) {
            throw new InvalidOperationException("Cannot " + (eTo == ServiceControllerStatus.Running ? "start" : "stop") + " service " + ServiceName + ": it is " + Status + ".");
        }
        File.AppendAllText(m_sStateFile, eTo + Environment.NewLine);
    }
}
