using System.Diagnostics;

namespace telneno;

/// <summary>
/// Process helpers that report failure as false instead of throwing.
/// </summary>
public static class MUtils {

    /// <summary>
    /// WaitForExit without a timeout also waits until redirected output is drained, so the exit
    /// code and the output are final when this returns true.
    /// </summary>
    public static bool WaitProcessCompletelyExited(Process oProcess) {
        try {
            oProcess.WaitForExit();
            return oProcess.HasExited;
        } catch (Exception) {
            return false;
        }
    }

    public static bool SafeStartProcess(string sPath) {
        try {
            return Process.Start(new ProcessStartInfo(sPath) { UseShellExecute = true }) != null;
        } catch (Exception) {
            return false;
        }
    }
}
