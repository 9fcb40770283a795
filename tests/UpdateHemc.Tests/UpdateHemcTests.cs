/*
 * Runs UpdateHemc.exe as a separate process, with http_proxy pointed at a local UpdateServer that
 * offers build 2.0 of a generated file. Each test gets its own temp directory, and the server is
 * disposed after the test. Results are judged by the exit code, the files left in the download
 * directory and its Temp subfolder, and the request lines the server logged. Negative exit codes
 * pass through ProgramRunner.ExitStatus because only the low 8 bits arrive.
 */
using System.Reflection;
using Stubs.UpdateServer;
using Xunit;

public class UpdateHemcTests : IDisposable {

    private const string EXE = "UpdateHemc.exe";
    private const string UPDATE_FILE = "TELNENO_HEMC_Update.hemc_update";

    private readonly string m_sDir = ProgramRunner.NewTempDir();
    private readonly string m_sDownloadDir;
    private readonly byte[] m_aUpdate = new byte[300000];
    private readonly UpdateServer m_oServer;

    public UpdateHemcTests() {
        // A fixed seed makes the 300000 served bytes identical on every run.
        new Random(7).NextBytes(m_aUpdate);
        File.WriteAllBytes(Path.Combine(m_sDir, "update.bin"), m_aUpdate);
        m_sDownloadDir = Path.Combine(m_sDir, "download");
        m_oServer = new UpdateServer(0, "2.0", Path.Combine(m_sDir, "update.bin"));
    }

    public void Dispose() {
        m_oServer.Dispose();
    }

    private int Run(string sArguments, int nProxyPort = 0) {
        // Sending every request through the proxy setting points the program at the local server;
        // a nonzero nProxyPort overrides it.
        var cEnvironment = new Dictionary<string, string> { ["http_proxy"] = "http://127.0.0.1:" + (nProxyPort == 0 ? m_oServer.Port : nProxyPort) };
        return ProgramRunner.Run(EXE, sArguments, m_sDir, cEnvironment).ExitCode;
    }

    /// <summary>
    /// Temp holds Status.log, the info file and any partial download.
    /// </summary>
    private string Temp(string sName) => Path.Combine(m_sDownloadDir, "Temp", sName);

    [Fact]
    public void NewerBuild_IsDownloadedCheckedAndMovedWithItsStatusFiles() {
        Assert.Equal(0, Run("\"" + m_sDownloadDir + "\" 1.0 E7"));

        Assert.Equal(m_aUpdate, File.ReadAllBytes(Path.Combine(m_sDownloadDir, UPDATE_FILE)));
        Assert.Contains("/hemc/?Build=1.0&Embedded=E7", m_oServer.Requests[0]);
        Assert.EndsWith("Next Version: 2.0, Message: Downloaded version 2.0", File.ReadAllText(Temp("Status.log")));
        // The info file records the served build and the server's checksum, one key=value per
        // line.
        Assert.Equal(new[] { "Build=2.0", "Checksum=" + m_oServer.Md5 }, File.ReadAllLines(Temp("TELNENO_HEMC_Update.info.txt")));
        Assert.False(File.Exists(Temp(UPDATE_FILE)));
    }

    [Fact]
    public void CurrentBuildGivesMinus3AndTheSameFileAlreadyDownloadedMinus4() {
        // A current build equal to the served one ends with -3, arriving as -3 & 0xFF = 253.
        Assert.Equal(ProgramRunner.ExitStatus(-3), Run("\"" + m_sDownloadDir + "\" 2.0 E7"));
        Assert.EndsWith("Message: Already up to date.", File.ReadAllText(Temp("Status.log")));

        File.WriteAllBytes(Path.Combine(m_sDownloadDir, UPDATE_FILE), m_aUpdate);
        Assert.Equal(ProgramRunner.ExitStatus(-4), Run("\"" + m_sDownloadDir + "\" 1.0 E7"));
        // No file request was made, so the existing copy was recognised before downloading.
        Assert.DoesNotContain(m_oServer.Requests, s => s.Contains("/hemc/files/"));
    }

    [Fact]
    public void APartialDownloadOfTheSameUpdateResumesAndAnotherOneRestarts() {
        Directory.CreateDirectory(Path.Combine(m_sDownloadDir, "Temp"));
        File.WriteAllBytes(Temp(UPDATE_FILE), m_aUpdate.Take(1000).ToArray());
        // The checksum is lower-cased here yet the download still resumes, so the comparison
        // ignores case.
        File.WriteAllLines(Temp("TELNENO_HEMC_Update.info.txt"), new[] { "Build=2.0", "Checksum=" + m_oServer.Md5.ToLowerInvariant() });

        Assert.Equal(0, Run("\"" + m_sDownloadDir + "\" 1.0 E7"));
        // The 1000 bytes already on disk lead to a range request starting at offset 1000.
        Assert.Contains(m_oServer.Requests, s => s.EndsWith("/hemc/files/update.bin bytes=1000-"));
        Assert.Equal(m_aUpdate, File.ReadAllBytes(Path.Combine(m_sDownloadDir, UPDATE_FILE)));

        File.Delete(Path.Combine(m_sDownloadDir, UPDATE_FILE));
        File.WriteAllBytes(Temp(UPDATE_FILE), new byte[1000]);
        // A recorded build of 1.9 differs from the served 2.0, so the partial file is discarded
        // and the whole file is fetched.
        File.WriteAllLines(Temp("TELNENO_HEMC_Update.info.txt"), new[] { "Build=1.9", "Checksum=" + m_oServer.Md5 });
        // Clearing the log leaves only the second run's requests for the check at 193.
        m_oServer.Requests.Clear();

        Assert.Equal(0, Run("\"" + m_sDownloadDir + "\" 1.0 E7"));
        Assert.Contains(m_oServer.Requests, s => s.EndsWith("/hemc/files/update.bin"));
        Assert.Equal(m_aUpdate, File.ReadAllBytes(Path.Combine(m_sDownloadDir, UPDATE_FILE)));
    }

    [Fact]
    public void AWrongNumberOfArgumentsGivesMinus2AndASecondCopyMinus1() {
        Assert.Equal(ProgramRunner.ExitStatus(-2), Run("\"" + m_sDownloadDir + "\" 1.0"));

        // The running copy holds the program's named mutex; a second copy started meanwhile stops.
        using (var oRunningCopy = new Mutex(false, "Global\\28BC7A8B-4015-4071-A805-041F83981127")) {
            // A zero timeout takes the mutex at once, as a running copy would hold it.
            Assert.True(oRunningCopy.WaitOne(0, false));
            MethodInfo oMain = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EXE)).GetType("UpdateHemc.Program").GetMethod("Main");
            int nSecondCopy = 0;
            // Main runs on another thread because a mutex is re-entrant for the thread that owns
            // it.
            var oThread = new Thread(() => nSecondCopy = (int)oMain.Invoke(null, new object[] { new[] { m_sDownloadDir, "1.0", "E7" } }));
            oThread.Start();
            oThread.Join();
            Assert.Equal(-1, nSecondCopy);
            oRunningCopy.ReleaseMutex();
        }
        // Neither the argument error nor the stopped second copy creates the download directory.
        Assert.False(Directory.Exists(m_sDownloadDir));
    }

    [Fact]
    public void TheServerDownOrAWrongChecksumEndInTheUnexpectedErrorCode() {
        // Binding to port 0 picks a free port; stopping the listener leaves nothing listening
        // there, so connections are refused.
        var oClosed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        oClosed.Start();
        int nClosedPort = ((System.Net.IPEndPoint)oClosed.LocalEndpoint).Port;
        oClosed.Stop();
        Assert.Equal(ProgramRunner.ExitStatus(-99), Run("\"" + m_sDownloadDir + "\" 1.0 E7", nClosedPort));
        Assert.Contains("Message: Exception:", File.ReadAllText(Temp("Status.log")));

        // A checksum that does not match the served bytes fails the integrity check, and both the
        // final and the partial file are removed.
        m_oServer.Md5 = "00-11-22-33-44-55-66-77-88-99-AA-BB-CC-DD-EE-FF";
        Assert.Equal(ProgramRunner.ExitStatus(-99), Run("\"" + m_sDownloadDir + "\" 1.0 E7"));
        Assert.EndsWith("Exception: Downloaded file failed integrity check.", File.ReadAllText(Temp("Status.log")));
        Assert.False(File.Exists(Path.Combine(m_sDownloadDir, UPDATE_FILE)));
        Assert.False(File.Exists(Temp(UPDATE_FILE)));
    }
}
