/*
 * Runs the InputModeControl program as a child process against a motion engine stub that holds a
 * mode string. The tests check the program's exit codes and the mode the stub ends up holding.
 * They also cover the helper that finds the program through a registry install path, and the TCP
 * client's framing of incoming requests. Error exit codes are compared through
 * ProgramRunner.ExitStatus. Parallelization is off because the stub and the registry values are
 * shared.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Stubs.MotionEngine;
using telneno;
using telneno.RmtCtrlComm;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class InputModeControlTests {

    private const string EXE = "InputModeControl.exe";

    [Fact]
    public void Get_ExitsWithTheModeTheServiceHolds() {
        using (new MotionEngineService("2")) {
            // -g exits with the code of the mode the service holds: "2" maps to ModeAdaptiveAudio.
            Assert.Equal((int)ExitCode.ModeAdaptiveAudio, ProgramRunner.Run(EXE, "-g").ExitCode);
        }
    }

    [Fact]
    public void Set_EachModeIsHeldByTheServiceAndAdaptiveGamingStartsHaptiSync() {
        string sDir = ProgramRunner.NewTempDir();
        string sMarker = Path.Combine(sDir, "started");
        string sApp = Path.Combine(sDir, "HaptiSyncBgApp.sh");
        // A shell script stands in for the HaptiSync app and writes a marker file when it runs; it
        // is made executable and registered as the app's install path.
        File.WriteAllText(sApp, "#!/bin/sh\necho started > '" + sMarker + "'\n");
        Chmod(sApp);
        MRegistry.SetLocalMachineRegistryValue(@"SOFTWARE\TELNENO\HaptiSyncBgApp", "InstallPath", sApp);

        using (var oService = new MotionEngineService("0")) {
            // Each of these modes is sent as its service number, and none of them starts the app,
            // so the marker stays absent.
            foreach (var oCase in new[] { (InputMode.Game, "1"), (InputMode.AdaptiveAudio, "2"), (InputMode.Movie, "0") }) {
                Assert.Equal(0, ProgramRunner.Run(EXE, "-s " + (int)oCase.Item1).ExitCode);
                Assert.Equal(oCase.Item2, oService.Mode);
            }
            Assert.False(File.Exists(sMarker));

            Assert.Equal(0, ProgramRunner.Run(EXE, "-s " + (int)InputMode.Idhc).ExitCode);
            Assert.Equal("3", oService.Mode);
            // Only Idhc, held as "3", starts the app; the test polls up to 10 s for the marker.
            Assert.True(SpinWait.SpinUntil(() => File.Exists(sMarker), 10000));
        }
    }

    [Fact]
    public void Sync_WritesBackTheModeTheServiceHolds() {
        using (var oService = new MotionEngineService("1")) {
            // --sync exits with the held mode's code and leaves the service at "1".
            Assert.Equal((int)ExitCode.ModeGame, ProgramRunner.Run(EXE, "--sync").ExitCode);
            Assert.Equal("1", oService.Mode);
        }
    }

    [Fact]
    public void HelpUnknownModeAndNoService_GiveTheirExitCodes() {
        using (var oService = new MotionEngineService("1")) {
            var oHelp = ProgramRunner.Run(EXE, "-h");
            Assert.Equal(0, oHelp.ExitCode);
            // -h exits 0 and lists the modes, while no argument prints the same usage text and
            // exits with ErrorInvalidArgument.
            Assert.Contains("Adaptive Gaming = 3", oHelp.Output);

            var oNoArgument = ProgramRunner.Run(EXE, "");
            Assert.Equal(ProgramRunner.ExitStatus((int)ExitCode.ErrorInvalidArgument), oNoArgument.ExitCode);
            Assert.Contains("InputModeControl arguments:", oNoArgument.Output);

            Assert.Equal(ProgramRunner.ExitStatus((int)ExitCode.ErrorInvalidArgument), ProgramRunner.Run(EXE, "-s 9").ExitCode);
            Assert.Equal(ProgramRunner.ExitStatus((int)ExitCode.ErrorInvalidArgument), ProgramRunner.Run(EXE, "-s").ExitCode);
            // 0 is a defined InputMode without a service number: nothing is sent.
            Assert.Equal(ProgramRunner.ExitStatus((int)ExitCode.ErrorCommandFailed), ProgramRunner.Run(EXE, "-s 0").ExitCode);
            // None of the failed calls changed the held mode.
            Assert.Equal("1", oService.Mode);
        }

        // The using block has stopped the service, so -g now fails to connect.
        Assert.Equal(ProgramRunner.ExitStatus((int)ExitCode.ErrorConnectionFailed), ProgramRunner.Run(EXE, "-g").ExitCode);
    }

    [Fact]
    public void Helper_GetsSetsAndSyncsTheModeThroughTheInstalledProgram() {
        MRegistry.SetLocalMachineRegistryValue(@"SOFTWARE\TELNENO\InputModeControl", "InstallPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, EXE));
        using (var oService = new MotionEngineService("0")) {
            // The helper maps the held mode "0" to ModeMovie, and SetMode sends AdaptiveAudio as
            // "2".
            Assert.Equal(ExitCode.ModeMovie, InputModeControlHelper.GetMode());
            Assert.Equal(ExitCode.Success, InputModeControlHelper.SetMode(InputMode.AdaptiveAudio));
            Assert.Equal("2", oService.Mode);
            Assert.Equal(ExitCode.ModeAdaptiveAudio, InputModeControlHelper.Sync());
        }
        // The program's connection-failure code does not fit an exit status here (8 bits).
        Assert.Equal(ExitCode.ErrorInvalidExitCode, InputModeControlHelper.GetMode());

        // With the install path pointing at no file, the helper reports ErrorProcessNotFound.
        MRegistry.SetLocalMachineRegistryValue(@"SOFTWARE\TELNENO\InputModeControl", "InstallPath", "/nonexistent/InputModeControl.exe");
        Assert.Equal(ExitCode.ErrorProcessNotFound, InputModeControlHelper.GetMode());
    }

    [Fact]
    public void TcpCommClient_ParsesSeveralFramesInOneReadAndAFrameSplitOverThree() {
        // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
        var oListener = new TcpListener(IPAddress.Loopback, 0);
        oListener.Start();
        var oClient = new TcpCommClient();
        var cReceived = new List<string>();
        oClient.NewRequestEvent += o => { lock (cReceived) { cReceived.Add(o.GetCommand() + ":" + string.Join(",", o.GetArguments())); } };
        try {
            oClient.Connect(IPAddress.Loopback, ((IPEndPoint)oListener.LocalEndpoint).Port);
            using (NetworkStream oStream = oListener.AcceptTcpClient().GetStream()) {
                // Two complete frames are sent in one write, so the client must find both in one
                // read.
                byte[] aTwo = Frame("REXPM\x1E" + "1") .Concat(Frame("NEXPM\x1E" + "2\x1E\x19")).ToArray();
                oStream.Write(aTwo, 0, aTwo.Length);
                Assert.True(SpinWait.SpinUntil(() => { lock (cReceived) { return cReceived.Count == 2; } }, 5000));

                byte[] aSplit = Frame("WEXPM\x1E" + "3\x05");
                // The third frame is sent in pieces of 4 bytes, 3 bytes and the rest, with flushes
                // and pauses between them, so the client has to keep partial bytes until the end
                // marker arrives.
                oStream.Write(aSplit, 0, 4);
                oStream.Flush();
                Thread.Sleep(300);
                oStream.Write(aSplit, 4, 3);
                oStream.Flush();
                Thread.Sleep(300);
                oStream.Write(aSplit, 7, aSplit.Length - 7);
                Assert.True(SpinWait.SpinUntil(() => { lock (cReceived) { return cReceived.Count == 3; } }, 5000));
            }
        } finally {
            oClient.Disconnect();
            oListener.Stop();
        }
        // Each entry is the command, a colon and its arguments joined with commas, in arrival
        // order.
        Assert.Equal(new[] { "REXPM:1", "NEXPM:2,", "WEXPM:3" }, cReceived);
    }

    /// <summary>
    /// Wraps the ASCII body between a 0x02 start byte and a 0x03 end byte.
    /// </summary>
    private static byte[] Frame(string sBody) {
        return new byte[] { 0x02 }.Concat(System.Text.Encoding.ASCII.GetBytes(sBody)).Concat(new byte[] { 0x03 }).ToArray();
    }

    /// <summary>
    /// The script must be executable to be launched; the call waits until chmod exits.
    /// </summary>
    private static void Chmod(string sPath) {
        using (var oProcess = System.Diagnostics.Process.Start("chmod", "+x \"" + sPath + "\"")) { oProcess.WaitForExit(); }
    }
}
