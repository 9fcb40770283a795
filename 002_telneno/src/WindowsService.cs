using System.ServiceProcess;

namespace telneno;

public static class WindowsService {

    /// <summary>
    /// Stops the service unless it is already stopped, then starts it; each step waits up to
    /// nTimeoutMs and throws System.ServiceProcess.TimeoutException when the state is not reached.
    /// </summary>
    public static void RestartService(string sServiceName, int nTimeoutMs) {
        using (ServiceController oService = new ServiceController(sServiceName)) {
            TimeSpan oTimeout = TimeSpan.FromMilliseconds(nTimeoutMs);

            if (oService.Status != ServiceControllerStatus.Stopped) {
                oService.Stop();
                oService.WaitForStatus(ServiceControllerStatus.Stopped, oTimeout);
            }

            oService.Start();
            oService.WaitForStatus(ServiceControllerStatus.Running, oTimeout);
        }
    }
}
