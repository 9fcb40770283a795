/*
 * Runs the MonitorConfigHelper programs and checks what they leave behind. The main one sets a
 * value at an XML path in a settings file, and only when the value changes does it save the file
 * and restart the monitor service, which here is a file under SERVICES_DIR whose lines record the
 * service's states. The AxisRotation one writes its argument to the registry and rejects text, a
 * missing value and an overflow with an error exit status.
 */
using Microsoft.Win32;
using Xunit;

public class MonitorConfigHelperTests {

    [Fact]
    public void SetsTheValueSavesAndRestartsTheMonitorServiceOnlyWhenItChanges() {
        string sDir = ProgramRunner.NewTempDir();
        string sServices = Path.Combine(sDir, "services");
        Directory.CreateDirectory(sServices);
        string sService = Path.Combine(sServices, "TelnenoMotionPlayerMonitor");
        // The service file starts with the single line Running; the expected three lines show that
        // a restart adds Stopped and then Running.
        File.WriteAllText(sService, "Running\n");
        string sSettings = Path.Combine(sDir, "settings.xml");
        File.WriteAllText(sSettings, "<Settings><Monitor><Port value=\"40001\" /></Monitor></Settings>");
        var cEnvironment = new Dictionary<string, string> { ["SERVICES_DIR"] = sServices };

        var oRun = ProgramRunner.Run("MonitorConfigHelper.exe", "\"" + sSettings + "\" /Settings/Monitor/Port 40002", cEnvironment: cEnvironment);

        Assert.Equal(0, oRun.ExitCode);
        Assert.Contains("value=\"40002\"", File.ReadAllText(sSettings));
        Assert.Equal(new[] { "Running", "Stopped", "Running" }, File.ReadAllLines(sService));

        // A second run with the same value must leave the write time alone and add no service
        // lines, showing nothing was saved or restarted.
        DateTime dtSaved = File.GetLastWriteTimeUtc(sSettings);
        oRun = ProgramRunner.Run("MonitorConfigHelper.exe", "\"" + sSettings + "\" /Settings/Monitor/Port 40002", cEnvironment: cEnvironment);

        Assert.Equal(0, oRun.ExitCode);
        Assert.Equal(dtSaved, File.GetLastWriteTimeUtc(sSettings));
        Assert.Equal(3, File.ReadAllLines(sService).Length);
    }

    [Fact]
    public void AxisRotationWritesTheDwordOrRejectsTextAMissingValueAndAnOverflow() {
        var oRun = ProgramRunner.Run("MonitorConfigHelper.AxisRotation.exe", "90");
        Assert.Equal(0, oRun.ExitCode);
        using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\TELNENO\MotionService")) {
            // The registry hands a DWORD back as an int, so it compares equal to the int 90.
            Assert.Equal(90, oKey.GetValue("AxisRotation"));
        }

        oRun = ProgramRunner.Run("MonitorConfigHelper.AxisRotation.exe", "abc");
        Assert.Equal(ProgramRunner.ExitStatus(-1), oRun.ExitCode);
        Assert.Contains("Unable to parse 'abc'", oRun.Output);

        // 99999999999 is beyond the 32-bit range of a DWORD, and an empty argument gives nothing
        // to parse; both end with the same exit status as the text did.
        Assert.Equal(ProgramRunner.ExitStatus(-1), ProgramRunner.Run("MonitorConfigHelper.AxisRotation.exe", "99999999999").ExitCode);
        Assert.Equal(ProgramRunner.ExitStatus(-1), ProgramRunner.Run("MonitorConfigHelper.AxisRotation.exe", "").ExitCode);
    }
}
