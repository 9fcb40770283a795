using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

namespace telneno
{
    public enum InputMode
    {
        Unknown = 0,

        Movie = 1,
        Game = 2,
        Idhc = 3,
        AdaptiveAudio = 4,
    }

    /// <summary>
    /// Values 1 to 4 mirror InputMode so a mode returned as an exit code casts directly; gaps stay
    /// undefined and are rejected as invalid.
    /// </summary>
    public enum ExitCode
    {
        Success = 0,
        Cancel = -1,
        ModeMovie = 1,
        ModeGame,
        ModeIdhc,
        ModeAdaptiveAudio,

        // error codes for client process
        ErrorParsingFailed = 1000,
        ErrorInvalidArgument,

        // error codes for InputModeControlService
        ErrorCommandFailed = 1002,
        ErrorUnknownInputMode,
        ErrorNonUserInteractiveProcess,
        ErrorConnectionFailed,

        // addition error codes for client process
        ErrorException = 2000,
        ErrorProcessNotFound,
        ErrorFailedToStartProcess,
        ErrorInvalidExitCode,
        ErrorWaitingForProcess,
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public static class InputModeControlHelper
    {
        /// <summary>
        /// Getting the path of InputModeControl.exe
        /// </summary>
        /// <returns></returns>
        private static string GetProcessPath()
        {
            // Reads the install path under HKLM SOFTWARE\TELNENO; if the value is missing, the
            // File.Exists check in StartProcess reports ErrorProcessNotFound.
            return (string)MRegistry.GetRegistryValue(
                Registry.LocalMachine.OpenSubKey("SOFTWARE\\TELNENO", false),
                "InputModeControl", "InstallPath");
        }

        /// <summary>
        /// Wait for the process to exit
        /// </summary>
        /// <param name="oProcess"></param>
        /// <param name="nWaitMax"></param>
        /// <returns></returns>
        private static bool WaitForProcess(Process oProcess, int nWaitMax = 120000)
        {
            // On timeout a responding process gets a close request and 2 more seconds; true is
            // returned if it then exits, false after a kill.
            if (!oProcess.WaitForExit(nWaitMax))
            {
                // The process is taking too long in progress. Request the
                // application to shutdown gracefully. If that fails, terminate
                // the process.
                if (oProcess.Responding)
                {
                    // CloseMainWindow returns false when there is no main window, which goes
                    // straight to Kill.
                    if (!oProcess.CloseMainWindow() || !oProcess.WaitForExit(2000))
                    {
                        oProcess.Kill();
                        return false;
                    }
                }
                else
                {
                    oProcess.Kill();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Start the exe with the given arguments
        /// </summary>
        /// <param name="sArgs"></param>
        /// <param name="bRunAs"></param>
        /// <returns></returns>
        private static ExitCode StartProcess(string sArgs, bool bRunAs = false)
        {
            try
            {
                using Process oProcess = new Process();
                oProcess.StartInfo.FileName = GetProcessPath();
                // Shell execution is needed for the "runas" verb to request elevation; it also
                // means standard error is never redirected here.
                oProcess.StartInfo.UseShellExecute = true;
                oProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                oProcess.StartInfo.Arguments = sArgs;
                if (bRunAs)
                {
                    oProcess.StartInfo.Verb = "runas";
                }

                if (!System.IO.File.Exists(oProcess.StartInfo.FileName))
                {
                    AsyncLogging.LogErrorAsync(String.Format("Could not find file: {0}", oProcess.StartInfo.FileName));
                    return ExitCode.ErrorProcessNotFound;
                }

                // Start the process and wait for up to 120 seconds for it to
                // complete.
                if (!oProcess.Start())
                {
                    return ExitCode.ErrorFailedToStartProcess;
                }

                // Both the wait and the full exit must succeed before ExitCode is read; otherwise
                // the process is killed and reported as timed out.
                if (WaitForProcess(oProcess, 120000) && MUtils.WaitProcessCompletelyExited(oProcess))
                {
                    int nExitCode = oProcess.ExitCode;

                    // Any exit code outside this enum becomes ErrorInvalidExitCode, so new codes
                    // from the tool must be added here to pass through.
                    if (!Enum.IsDefined(typeof(ExitCode), nExitCode))
                    {
                        AsyncLogging.LogErrorAsync(String.Format("Invalid exit code: {0}", nExitCode));
                        return ExitCode.ErrorInvalidExitCode;
                    }

                    if (oProcess.StartInfo.RedirectStandardError)
                    {
                        AsyncLogging.LogErrorAsync(oProcess.StandardError.ReadToEnd());
                    }

                    return (ExitCode)nExitCode;
                }

                oProcess.Kill();
                AsyncLogging.LogErrorAsync("Process timed out");
                return ExitCode.ErrorWaitingForProcess;
            }
            catch (Exception ex)
            {
                Win32Exception ex1 = ex as Win32Exception;
                // Native error 1223 is raised when the user declines the elevation prompt, so it
                // maps to Cancel instead of ErrorException.
                if (ex1 != null && ex1.NativeErrorCode == 1223)
                {
                    AsyncLogging.LogErrorAsync(ex1, "Cancelled by user.");
                    return ExitCode.Cancel;
                }

                AsyncLogging.LogErrorAsync(ex, "Failed to run process.");
                return ExitCode.ErrorException;
            }
        }

        /// <summary>
        /// Get the current input mode
        /// </summary>
        /// <returns></returns>
        public static ExitCode GetMode()
        {
            // The tool reports the current mode through its exit code, one of ModeMovie to
            // ModeAdaptiveAudio.
            return StartProcess("-g");
        }

        /// <summary>
        /// Set an input mode
        /// </summary>
        /// <param name="eSysMode"></param>
        /// <returns></returns>
        public static ExitCode SetMode(InputMode eSysMode)
        {
            // Sends the numeric enum value, e.g. InputMode.Game gives "-s 2".
            return StartProcess("-s " + (int)eSysMode);
        }

        /// <summary>
        /// Request a synchronization
        /// </summary>
        /// <returns></returns>
        public static ExitCode Sync()
        {
            return StartProcess("-y");
        }

        /// <summary>
        /// To start HaptiSyncBgApp
        /// </summary>
        /// <returns></returns>
        public static bool StartHaptiSyncBgApp()
        {
            var strPath = (string)MRegistry.GetRegistryValue(
                 Registry.LocalMachine.OpenSubKey("SOFTWARE\\TELNENO", false),
                 "HaptiSyncBgApp", "InstallPath");
            // Matches running processes by file name without extension, so any process with that
            // name counts as running and the start is skipped.
            if (Process.GetProcessesByName(Path.GetFileNameWithoutExtension(strPath)).Length < 1)
            {
                return MUtils.SafeStartProcess(strPath);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// To write logs in log4net
        /// </summary>
        /// <param name="sMessage"></param>
        public static void LogError(string sMessage)
        {
            // Configures logging from "log4net.config" on first use so calls work without separate
            // setup.
            if (!AsyncLogging.IsInit)
            {
                AsyncLogging.Configure("log4net");
                AsyncLogging.LogInfoAsync("Logging start");
            }
            // Exceptions from LogErrorAsync are swallowed so logging can never fail the caller.
            try
            {
                AsyncLogging.LogErrorAsync(sMessage);
            }
            catch (Exception) { }
        }
    }
}
