using System.Diagnostics;

/// <summary>
/// Runs a built program of the suite as its README starts it: under Mono for a net48 .exe, with
/// the native stand-ins of stubs/bin on the library path and MONO_IOMAP=all.
/// </summary>
public static class ProgramRunner {

    public static string StubsBin => Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/bin"));

    public static (int ExitCode, string Output) Run(string sExe, string sArguments, string sWorkDir = null, IDictionary<string, string> cEnvironment = null, int nTimeoutMs = 60000) {
        var oStartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, sExe) + "\" " + sArguments) {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = sWorkDir ?? AppDomain.CurrentDomain.BaseDirectory,
        };
        oStartInfo.EnvironmentVariables["MONO_IOMAP"] = "all";
        oStartInfo.EnvironmentVariables["LD_LIBRARY_PATH"] = StubsBin;
        if (cEnvironment != null) {
            foreach (var oPair in cEnvironment) { oStartInfo.EnvironmentVariables[oPair.Key] = oPair.Value; }
        }
        using (Process oProcess = Process.Start(oStartInfo)) {
            var oError = oProcess.StandardError.ReadToEndAsync();
            var oOutput = oProcess.StandardOutput.ReadToEndAsync();
            if (!oProcess.WaitForExit(nTimeoutMs)) {
                oProcess.Kill();
                throw new TimeoutException(sExe + " " + sArguments + " did not exit");
            }
            return (oProcess.ExitCode, oOutput.Result + oError.Result);
        }
    }

    /// <summary>
    /// A process exit status holds 8 bits here, so a program's code arrives modulo 256.
    /// </summary>
    public static int ExitStatus(int nCode) => nCode & 0xFF;

    public static string NewTempDir() {
        string sDir = Path.Combine(Path.GetTempPath(), "telneno-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(sDir);
        return sDir;
    }
}
