/*
 * Drives DevicePanelUI through PanelDriver. Each Fact prepares the machine with NewMachine, may
 * write a configuration XML and start a monitor service, then passes the name of a scenario method
 * to PanelDriver.Run. The driver looks that method up by name in the panel's own domain and calls
 * it to queue steps, which then run on the UI thread. After the run, the Fact checks the state
 * left behind: the saved XML, the device log, the texts of the closed message boxes, or marker
 * files written by scripts the panel started. Scenario methods must therefore stay public and
 * static and take one PanelDriver, and their names must match the strings passed through nameof.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Xml.Linq;
using DevicePanelUI.Controls;
using Microsoft.Win32;
using Stubs.AppCastServer;
using Stubs.MonitorService;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PanelTests {

    /// <summary>
    /// Two devices, one per line, in the format the device file takes.
    /// </summary>
    private const string SPEAKERS_AND_HEADSET = "Speakers;1\nHeadset;2\n";

    /// <summary>
    /// The device library's log lives next to the device file with ".log" appended; while nothing
    /// has been logged this returns "", so Contains and Trim still work.
    /// </summary>
    private static string Log => File.Exists(Environment.GetEnvironmentVariable("TELVERO_DEVICES") + ".log") ? File.ReadAllText(Environment.GetEnvironmentVariable("TELVERO_DEVICES") + ".log") : "";

    private static void WriteConfig(string sXml) {
        // NewMachine only points XDG_DATA_HOME at a new folder, so the settings folder has to be
        // created before the file is written.
        Directory.CreateDirectory(Path.GetDirectoryName(PanelDriver.ConfigFile));
        File.WriteAllText(PanelDriver.ConfigFile, sXml);
    }

    /// <summary>
    /// The file is reloaded on each access, so after a run it shows what the panel saved.
    /// </summary>
    private static XElement Config => XElement.Load(PanelDriver.ConfigFile);

    private static string Script(string sDir, string sName, string sMarker) {
        string sPath = Path.Combine(sDir, sName);
        // The script writes its own path into the marker file; chmod makes it runnable, and the
        // tests wait for the marker to appear.
        File.WriteAllText(sPath, "#!/bin/sh\necho \"$0\" > '" + sMarker + "'\n");
        Process.Start("chmod", "+x \"" + sPath + "\"").WaitForExit();
        return sPath;
    }

    // ----- Start, edit and save (issue 7)

    [Fact]
    public void FirstStart_OpensTheWindowAndWritesTheDefaultConfiguration() {
        // No configuration is written, so the panel starts without one and has to report it.
        PanelDriver.NewMachine("Speakers;1\n");
        using (new MonitorService()) {
            string[] aMessages = PanelDriver.Run(nameof(FirstStart));

            Assert.Contains(aMessages, s => s.StartsWith("No existing configuration found."));
            Assert.Equal("1", Config.Element("Default").Attribute("MainLevel").Value);
        }
    }

    public static void FirstStart(PanelDriver d) => d.Do(() => {
        Assert.Equal("TELNENO Motion Players", d.Form.Text);
        Assert.True(File.Exists(PanelDriver.ConfigFile));
        // The tree lists a Defaults node first, then one node per device in priority order.
        Assert.Equal(new[] { "Defaults", "Speakers" }, d.Get<TreeView>("m_oPriorityDeviceTree").Nodes.Cast<TreeNode>().Select(o => o.Text));
    });

    [Fact]
    public void Editing_DefaultsAndADeviceEnablesApplyAndApplySavesTheXml() {
        PanelDriver.NewMachine(SPEAKERS_AND_HEADSET);
        // Speakers overrides MainLevel with 0.8, Headset overrides nothing, and the defaults carry
        // Spectrum 0.1, which the balance slider shows for a device that does not override it.
        WriteConfig("<MotionConfig><Default Name=\"Speakers\" MainLevel=\"1\" Spectrum=\"0.1\" /><ConfiguredDevices><Device Name=\"Speakers\" MainLevel=\"0.8\" /><Device Name=\"Headset\" /></ConfiguredDevices></MotionConfig>");
        using (new MonitorService()) {
            // Empty: a successful Apply shows no message box.
            Assert.Empty(PanelDriver.Run(nameof(EditAndApply)));
        }

        XElement oDefault = Config.Element("Default");
        Assert.Equal("0.5", oDefault.Attribute("MainLevel").Value);
        Assert.Equal("10", oDefault.Attribute("BufferLatencyMs").Value);
        XElement oSpeakers = Config.Element("ConfiguredDevices").Elements("Device").First();
        Assert.Equal("Speakers", oSpeakers.Attribute("Name").Value);
        // The reset put the level back on the default; the balance and the platform are overridden.
        Assert.Null(oSpeakers.Attribute("MainLevel"));
        Assert.Equal("0.3", oSpeakers.Attribute("Spectrum").Value);
        // The platform combo's choice is stored inside the ActuatorUsages value, not in an
        // attribute of its own.
        Assert.Contains("\"position\":10", oSpeakers.Attribute("ActuatorUsages").Value);
    }

    /// <summary>
    /// The controls are fetched inside the first step, because the window exists only once the
    /// steps run; the locals are captured so later code in the step can use them.
    /// </summary>
    public static void EditAndApply(PanelDriver d) {
        TreeView oTree = null;
        SliderArea oLevel = null, oBalance = null, oLatency = null;
        d.Do(() => {
            oTree = d.Get<TreeView>("m_oPriorityDeviceTree");
            oLevel = d.Get<SliderArea>("m_oDeviceVolumeSlider");
            oBalance = d.Get<SliderArea>("m_oDeviceBalanceSlider");
            oLatency = d.Get<SliderArea>("m_oDeviceLatencySlider");
            // Apply stays disabled until a value changes.
            Assert.False(d.Get<Button>("m_oApplyButton").Enabled);

            // Node 0 is Defaults, whose sliders have no override check box.
            oTree.SelectedNode = oTree.Nodes[0];
            Assert.False(oLevel.CheckBoxVisibility);
            oLevel.Value = 0.5m;
            oLatency.Value = 10;
            Assert.True(d.Get<Button>("m_oApplyButton").Enabled);

            // Selecting Speakers shows its own level, 0.8, with the override on, and the default
            // balance, 0.1, with the override off.
            oTree.SelectedNode = oTree.Nodes[1];
            Assert.Equal(0.8m, oLevel.Value);
            Assert.True(oLevel.CheckBoxValue);
            Assert.False(oBalance.CheckBoxValue);
            Assert.Equal(0.1m, oBalance.Value);

            oBalance.CheckBoxValue = true;
            oBalance.Value = 0.3m;
            d.Get<ComboArea>("m_oPlatformOptimizationCombo").CheckBoxValue = true;
            d.Get<ComboArea>("m_oPlatformOptimizationCombo").Value = 2;
            // The level's reset button: back to the defaults' value, override off.
            ((Button)typeof(InputArea).GetField("m_oResetButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oLevel)).PerformClick();
            Assert.False(oLevel.CheckBoxValue);
            Assert.Equal(0.5m, oLevel.Value);

            d.Get<Button>("m_oApplyButton").PerformClick();
            // A successful Apply disables the button again until the next change.
            Assert.False(d.Get<Button>("m_oApplyButton").Enabled);
        });
    }

    [Fact]
    public void ChangingADevicesPriority_MovesItAndTheDefaultsFollowTheTopDevice() {
        PanelDriver.NewMachine(SPEAKERS_AND_HEADSET);
        WriteConfig("<MotionConfig><Default Name=\"Speakers\" /><ConfiguredDevices><Device Name=\"Speakers\" /><Device Name=\"Headset\" /></ConfiguredDevices></MotionConfig>");
        using (new MonitorService()) {
            PanelDriver.Run(nameof(MoveHeadsetUp));
        }

        // Moving Headset to the top also moved the Default element's Name to Headset.
        Assert.Equal("Headset", Config.Element("Default").Attribute("Name").Value);
        Assert.Equal(new[] { "Headset", "Speakers" }, Config.Element("ConfiguredDevices").Elements("Device").Select(o => o.Attribute("Name").Value));
    }

    public static void MoveHeadsetUp(PanelDriver d) => d.Do(() => {
        TreeView oTree = d.Get<TreeView>("m_oPriorityDeviceTree");
        // Node 2 is Headset, the lowest device, so only the increase button is enabled.
        oTree.SelectedNode = oTree.Nodes[2];
        Assert.True(d.Get<Button>("m_oIncreasePriorityButton").Enabled);
        Assert.False(d.Get<Button>("m_oDecreasePriorityButton").Enabled);

        d.Get<Button>("m_oIncreasePriorityButton").PerformClick();

        Assert.Equal(new[] { "Defaults", "Headset", "Speakers" }, oTree.Nodes.Cast<TreeNode>().Select(o => o.Text));
        Assert.Equal("Headset", oTree.SelectedNode.Text);
        Assert.False(d.Get<Button>("m_oIncreasePriorityButton").Enabled);
        // OK saves and closes the window; the queue is empty by then, so the driver has nothing
        // left to run.
        d.Get<Button>("m_oOkButton").PerformClick();
    });

    [Fact]
    public void OkSavesAndANewStartShowsTheValuesWhileCancelDiscards() {
        PanelDriver.NewMachine("Speakers;1\n");
        WriteConfig("<MotionConfig><Default /><ConfiguredDevices><Device Name=\"Speakers\" /></ConfiguredDevices></MotionConfig>");
        using (new MonitorService()) {
            PanelDriver.Run(nameof(SetLevelAndOk));
            Assert.Equal("0.4", Config.Element("Default").Attribute("MainLevel").Value);

            // This second run is a new domain reading the saved file; Cancel after a change leaves
            // the 0.4 on disk.
            PanelDriver.Run(nameof(SeeLevelChangeItAndCancel));
            Assert.Equal("0.4", Config.Element("Default").Attribute("MainLevel").Value);
        }
    }

    public static void SetLevelAndOk(PanelDriver d) => d.Do(() => {
        d.Get<SliderArea>("m_oDeviceVolumeSlider").Value = 0.4m;
        // The combo is changed too, so the next run can check that combo values are saved as well
        // as sliders.
        d.Get<ComboArea>("m_oAxisRotationCombo").Value = 1;
        d.Get<Button>("m_oOkButton").PerformClick();
    });

    public static void SeeLevelChangeItAndCancel(PanelDriver d) => d.Do(() => {
        Assert.Equal(0.4m, d.Get<SliderArea>("m_oDeviceVolumeSlider").Value);
        Assert.Equal(1, d.Get<ComboArea>("m_oAxisRotationCombo").Value);
        d.Get<SliderArea>("m_oDeviceVolumeSlider").Value = 0.9m;
        d.Get<Button>("m_oCancelButton").PerformClick();
    });

    // ----- Devices, test, reset, monitor service, monitor, help and updates (issue 8)

    private static void WriteDevices(string sDevices) => File.WriteAllText(Environment.GetEnvironmentVariable("TELVERO_DEVICES"), sDevices);

    /// <summary>
    /// The marker path is kept in the environment, which the panel's domain shares, so a scenario
    /// running there finds the same path as the Fact that set it.
    /// </summary>
    private static string Marker => Environment.GetEnvironmentVariable("PANEL_TEST_MARKER");

    private static string NewMarker(string sDir) {
        string sMarker = Path.Combine(sDir, "marker");
        Environment.SetEnvironmentVariable("PANEL_TEST_MARKER", sMarker);
        return sMarker;
    }

    private static string[] Nodes(PanelDriver d) => d.Get<TreeView>("m_oPriorityDeviceTree").Nodes.Cast<TreeNode>().Select(o => o.Text).ToArray();

    private static void Select(PanelDriver d, string sNode) {
        TreeView oTree = d.Get<TreeView>("m_oPriorityDeviceTree");
        // Single throws if no node, or more than one node, has the text.
        oTree.SelectedNode = oTree.Nodes.Cast<TreeNode>().Single(o => o.Text == sNode);
    }

    [Fact]
    public void Refresh_ListsTheDevicesThatTheMotionServiceReports() {
        PanelDriver.NewMachine("Speakers;1\n");
        WriteConfig("<MotionConfig><Default /><ConfiguredDevices /></MotionConfig>");
        using (new MonitorService()) {
            PanelDriver.Run(nameof(AddHeadsetAndRefresh));
        }
    }

    public static void AddHeadsetAndRefresh(PanelDriver d) => d.Do(() => {
        Assert.Equal(new[] { "Defaults", "Speakers" }, Nodes(d));
        // The device file is rewritten while the panel runs; Refresh reads it again and adds
        // Headset after Speakers.
        WriteDevices("Speakers;1\nHeadset;2\n");
        d.Get<Button>("m_oRefreshButton").PerformClick();
        Assert.Equal(new[] { "Defaults", "Speakers", "Headset" }, Nodes(d));
    });

    [Fact]
    public void Test_StartsAndStopsTheDeviceTestAndARefusedTestShowsItsMessage() {
        PanelDriver.NewMachine(SPEAKERS_AND_HEADSET);
        using (new MonitorService()) {
            string[] aMessages = PanelDriver.Run(nameof(TestSpeakersThenAMissingDevice));

            // Only the first test start and its stop reach the log; the refused start on a missing
            // device adds no line.
            Assert.Equal(new[] { "test Speakers", "test stop" }, Log.Trim().Split('\n'));
            Assert.Contains("Device is not found.", aMessages);
        }
    }

    /// <summary>
    /// The device test runs asynchronously, so each click is followed by a WaitFor. The last wait
    /// needs both the message and the check box cleared again.
    /// </summary>
    public static void TestSpeakersThenAMissingDevice(PanelDriver d) {
        CheckBox oTest = null;
        d.Do(() => {
            Select(d, "Speakers");
            oTest = d.Get<CheckBox>("m_oTestButton");
            oTest.Checked = true;
        }).WaitFor(() => Log.Contains("test Speakers"))
          .Do(() => oTest.Checked = false)
          .WaitFor(() => Log.Contains("test stop"))
          .Do(() => {
              // Removing Speakers from the device file makes the next test start fail with "Device
              // is not found.".
              WriteDevices("Headset;2\n");
              oTest.Checked = true;
          }).WaitFor(() => d.Messages.Contains("Device is not found.") && !oTest.Checked);
    }

    [Fact]
    public void Reset_ResetsTheSelectedDeviceOrAllOfThem() {
        PanelDriver.NewMachine(SPEAKERS_AND_HEADSET);
        using (new MonitorService()) {
            string[] aMessages = PanelDriver.Run(nameof(ResetSpeakersThenAll));

            // Resetting with a device node selected resets that device, and with Defaults selected
            // resets all. The third reset, with no devices left, logs nothing and shows one
            // failure message.
            Assert.Equal(new[] { "reset Headset", "reset all" }, Log.Trim().Split('\n'));
            Assert.Single(aMessages, s => s.StartsWith("Failed to reset motion device."));
        }
    }

    public static void ResetSpeakersThenAll(PanelDriver d) => d.Do(() => {
        Select(d, "Headset");
        d.Get<Button>("m_oResetButton").PerformClick();
        Select(d, "Defaults");
        d.Get<Button>("m_oResetButton").PerformClick();
        WriteDevices("");
        d.Get<Button>("m_oResetButton").PerformClick();
    });

    [Fact]
    public void TheDefaultModeIsReadFromAndAppliedToTheMonitorService() {
        PanelDriver.NewMachine("Speakers;1\n");
        WriteConfig("<MotionConfig><Default /><ConfiguredDevices /></MotionConfig>");
        using (var oMonitor = new MonitorService()) {
            // The monitor service's value for this parameter is preset to 2, the mode the combo is
            // expected to show at start.
            oMonitor.SoftwareParameters["6000"] = "2";
            Assert.Empty(PanelDriver.Run(nameof(SeeHoldLowAndApplyHoldCenter)));
            // Applying mode 1 wrote 1 back to the same parameter.
            Assert.Equal("1", oMonitor.SoftwareParameters["6000"]);
        }

        // Without the service, the mode cannot be applied, and the error is shown.
        string[] aMessages = PanelDriver.Run(nameof(ApplyPark));
        Assert.Contains("Error saving configuration: Failed to set default mode. Check that TELNENO Monitor Service is running.", aMessages);
    }

    public static void SeeHoldLowAndApplyHoldCenter(PanelDriver d) => d.Do(() => {
        Assert.Equal(2, d.Get<ComboArea>("m_oDefaultModeCombo").Value);
        d.Get<ComboArea>("m_oDefaultModeCombo").Value = 1;
        d.Get<Button>("m_oApplyButton").PerformClick();
    });

    public static void ApplyPark(PanelDriver d) => d.Do(() => {
        d.Get<ComboArea>("m_oDefaultModeCombo").Value = 2;
        d.Get<Button>("m_oApplyButton").PerformClick();
    });

    [Fact]
    public void Monitor_StartsTheSystemMonitorInstalledAtTheRegistryPath() {
        string sDir = PanelDriver.NewMachine("Speakers;1\n");
        string sMarker = NewMarker(sDir);
        // The registry InstallPath points at a script; clicking the monitor button starts it, and
        // the script writes the marker.
        telneno.MRegistry.SetLocalMachineRegistryValue(@"SOFTWARE\TELNENO\System Monitor", "InstallPath", Script(sDir, "monitor.sh", sMarker));
        using (new MonitorService()) {
            PanelDriver.Run(nameof(ClickMonitor));
        }
    }

    public static void ClickMonitor(PanelDriver d) => d.Do(() => {
        Assert.True(d.Get<Button>("m_oDiagButton").Enabled);
        d.Get<Button>("m_oDiagButton").PerformClick();
    }).WaitFor(() => File.Exists(Marker));

    [Fact]
    public void Help_IsOfferedAndOpenedOnlyWhenTheHelpFileIsPresent() {
        string sDir = PanelDriver.NewMachine("Speakers;1\n");
        // The help folder is created under the test's base directory, which is also the panel's
        // application base.
        string sHelpDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help", "TelroLor");
        using (new MonitorService()) {
            PanelDriver.Run(nameof(HelpIsHidden));

            Directory.CreateDirectory(sHelpDir);
            // The help file is a script that writes the marker when the panel opens it.
            Script(sHelpDir, "help.hta", NewMarker(sDir));
            try {
                PanelDriver.Run(nameof(OpenHelp));
            } finally {
                // The Help folder is removed even when the run fails, so later runs find no help
                // file.
                Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Help"), true);
            }
        }
    }

    public static void HelpIsHidden(PanelDriver d) => d.Do(() => Assert.False(d.Get<Button>("m_oHelpButton").Visible));

    public static void OpenHelp(PanelDriver d) => d.Do(() => {
        Assert.True(d.Get<Button>("m_oHelpButton").Visible);
        d.Get<Button>("m_oHelpButton").PerformClick();
    }).WaitFor(() => File.Exists(Marker));

    [Fact]
    public void Updater_OffersANewerVersionAndInstallsItButStaysQuietOtherwise() {
        string sDir = PanelDriver.NewMachine("Speakers;1\n");
        string sMarker = NewMarker(sDir);
        string sArchive = Path.Combine(sDir, "MotionCore.zip");
        WriteSetupArchive(sArchive, sMarker);
        // NewMachine turns the updater off, so it is turned back on for this run.
        telneno.MRegistry.SetLocalMachineRegistryValue(PanelDriver.MOTION_CORE, "UpdaterDisabled", 0);
        using (new MonitorService())
        using (var oAppCast = new AppCastServer(18123, "1.3.0", sArchive)) {
            telneno.MRegistry.SetLocalMachineRegistryValue(PanelDriver.MOTION_CORE, "AppCast", oAppCast.Url + "MotionCore.xml");
            PanelDriver.Run(nameof(AcceptTheUpdate));
            // Accepting the offer reads the appcast and then downloads the archive; the marker
            // shows that its setup program ran.
            Assert.Equal(new[] { "/MotionCore.xml", "/MotionCore.zip" }, oAppCast.Requests);

            // Disabled: the appcast is not even read.
            telneno.MRegistry.SetLocalMachineRegistryValue(PanelDriver.MOTION_CORE, "UpdaterDisabled", 1);
            PanelDriver.Run(nameof(NoUpdateIsOffered));
            // The count is still 2, so the disabled updater made no request.
            Assert.Equal(2, oAppCast.Requests.Count);
        }
        telneno.MRegistry.SetLocalMachineRegistryValue(PanelDriver.MOTION_CORE, "UpdaterDisabled", 0);
        using (new MonitorService())
        using (var oSameVersion = new AppCastServer(18124, "1.2.0")) {
            telneno.MRegistry.SetLocalMachineRegistryValue(PanelDriver.MOTION_CORE, "AppCast", oSameVersion.Url + "MotionCore.xml");
            PanelDriver.Run(nameof(NoUpdateIsOffered));
            Assert.Equal(new[] { "/MotionCore.xml" }, oSameVersion.Requests);
        }
    }

    /// <summary>
    /// The update window is found by its title among the open forms.
    /// </summary>
    private static Form UpdateWindow => Application.OpenForms.Cast<Form>().FirstOrDefault(o => o.Text == "TELNENO Motion Core Update");

    public static void AcceptTheUpdate(PanelDriver d) => d.WaitFor(() => UpdateWindow != null)
        .Do(() => {
            Assert.Contains("1.3.0 (installed: 1.2.0)", UpdateWindow.Controls.OfType<System.Windows.Forms.Label>().Single().Text);
            UpdateWindow.Controls.OfType<Button>().Single(o => o.Text == "Yes").PerformClick();
        }).WaitFor(() => File.Exists(Marker));

    public static void NoUpdateIsOffered(PanelDriver d) {
        // The updater gets three seconds to open its window before the step checks that none
        // appeared.
        DateTime dtEnd = DateTime.UtcNow.AddSeconds(3);
        d.WaitFor(() => DateTime.UtcNow > dtEnd).Do(() => Assert.Null(UpdateWindow));
    }

    /// <summary>
    /// An archive whose MotionCore\Setup.exe is a program that writes the marker file.
    /// </summary>
    private static void WriteSetupArchive(string sArchive, string sMarker) {
        string sBuild = Path.Combine(Path.GetDirectoryName(sArchive), "setup");
        Directory.CreateDirectory(sBuild);
        // Save access lets the generated assembly be written to disk in the build folder.
        AssemblyBuilder oAssembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("Setup"), AssemblyBuilderAccess.Save, sBuild);
        TypeBuilder oType = oAssembly.DefineDynamicModule("Setup", "Setup.exe").DefineType("Setup", TypeAttributes.Public);
        MethodBuilder oMain = oType.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
        ILGenerator oIL = oMain.GetILGenerator();
        // The emitted Main loads the marker path and the text "installed", calls
        // File.WriteAllText, and returns.
        oIL.Emit(OpCodes.Ldstr, sMarker);
        oIL.Emit(OpCodes.Ldstr, "installed");
        oIL.Emit(OpCodes.Call, typeof(File).GetMethod("WriteAllText", new[] { typeof(string), typeof(string) }));
        oIL.Emit(OpCodes.Ret);
        oType.CreateType();
        // A console entry point makes Setup.exe runnable on its own.
        oAssembly.SetEntryPoint(oMain, PEFileKinds.ConsoleApplication);
        oAssembly.Save("Setup.exe");
        using (ZipArchive oZip = ZipFile.Open(sArchive, ZipArchiveMode.Create)) {
            // Inside the archive the program sits at MotionCore/Setup.exe.
            oZip.CreateEntryFromFile(Path.Combine(sBuild, "Setup.exe"), "MotionCore/Setup.exe");
        }
    }
}
