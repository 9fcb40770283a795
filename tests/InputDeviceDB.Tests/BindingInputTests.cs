/*
 * Exercises the BindingInput singleton against stubbed native bindings. A static constructor
 * points the data directory at a fresh temp folder through an environment variable. It also
 * creates a WPF Application whose resource strings appear as the prefixes in the expected labels.
 * Tests push input through InputDeviceApiBindings (SendEvents, ConnectDevice, DisconnectDevice,
 * SendVuMeter) and collect whatever the singleton raises into BlockingCollections, which Wait
 * drains with a 5 second timeout. Handlers are detached in finally because the singleton outlives
 * each test, and parallelization is off for the same reason.
 */
using System.Collections.Concurrent;
using System.Windows;
using Microsoft.Win32;
using Stubs.MotionEngine;
using telneno;
using telneno.InputDeviceDB;
using telneno.InputDeviceInfo;
using Xunit;
using static telneno.InputDeviceEvent;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class BindingInputTests {

    /// <summary>
    /// A single folder shared by every test in the class; the profile test reads profiles.json from
    /// it.
    /// </summary>
    private static readonly string g_sDataDir;

    /// <summary>
    /// The environment variable is set before Input is first used. WPF allows only one Application
    /// per AppDomain, so it is created once here and not per test.
    /// </summary>
    static BindingInputTests() {
        g_sDataDir = Path.Combine(Path.GetTempPath(), "InputDeviceDB.Tests." + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("INPUT_DEVICE_DATA_DIR", g_sDataDir);
        new Application().Resources = new ResourceDictionary { ["TagKeyboard"] = "Keyboard", ["TagJoystick"] = "Joystick", ["TagMouse"] = "Mouse", ["TagGameController"] = "Controller" };
    }

    private static BindingInput Input => BindingInput.GetInstance();

    /// <summary>
    /// TryTake blocks for up to 5000 ms; a timeout fails the test with "nothing was raised".
    /// </summary>
    private static T Wait<T>(BlockingCollection<T> cReceived) {
        Assert.True(cReceived.TryTake(out T oItem, 5000), "nothing was raised");
        return oItem;
    }

    [Fact]
    public void Profiles_AreListedAddedReadUpdatedAndDeleted() {
        Profiles oTemplates = Tools.JsonToObject<Profiles>(Input.GetTemplates());
        // The shipped templates are expected in this order: Template, Tutorial, Test.
        Assert.Equal(new[] { eProfileType.Template, eProfileType.Tutorial, eProfileType.Test }, oTemplates.profiles.Select(o => o.Type).ToArray());
        Profile oTemplate = Tools.JsonToObject<Profile>(Input.GetTemplate("template-racing")).AfterJsonLoad();
        Assert.Equal("Racing", oTemplate.Name);

        Profile oProfile = (Profile)oTemplate.Clone();
        oProfile.Id = "profile-1";
        oProfile.Type = eProfileType.Custom;
        Assert.True(Input.AddProfile(oProfile.ToString()));
        // Adding a profile whose Id already exists returns false.
        Assert.False(Input.AddProfile(oProfile.ToString()));
        Assert.Contains(Tools.JsonToObject<Profiles>(Input.GetProfiles()).profiles, o => o.Id == "profile-1" && o.Type == eProfileType.Custom);

        oProfile.Name = "Rally";
        Assert.True(Input.UpdateProfile(oProfile.ToString()));
        Assert.Equal("Rally", Tools.JsonToObject<Profile>(Input.GetProfile("profile-1")).Name);
        // An update is written through to profiles.json in the data folder.
        Assert.Contains("Rally", File.ReadAllText(Path.Combine(g_sDataDir, "profiles.json")));

        Assert.True(Input.DeleteProfile("profile-1"));
        Assert.Null(Input.GetProfile("profile-1"));
        // Once deleted, the profile can be neither deleted again nor updated.
        Assert.False(Input.DeleteProfile("profile-1"));
        Assert.False(Input.UpdateProfile(oProfile.ToString()));
    }

    [Fact]
    public void SetActiveProfile_IsReportedBySettingsAndRaisesOnActiveProfileEvent() {
        var cRaised = new BlockingCollection<telneno.InputDeviceSettings.InputDeviceSettingsManaged>();
        EventHandler<telneno.InputDeviceSettings.InputDeviceSettingsManaged> fHandler = (o, oSettings) => cRaised.Add(oSettings);
        Input.OnActiveProfileEvent += fHandler;
        try {
            // One call is expected to raise the event, show in GetSettings and reach the bindings'
            // applied settings.
            Input.SetActiveProfile("profile-2");
            Assert.Equal("profile-2", Wait(cRaised).m_sActiveProfileId);
            Assert.Equal("profile-2", Input.GetSettings().Value.m_sActiveProfileId);
            Assert.Equal("profile-2", InputDeviceApiBindings.AppliedSettings.Value.m_sActiveProfileId);

            Input.SetHapticEnabled(false);
            // Changing haptics raises the event again and keeps the active profile.
            Assert.False(Wait(cRaised).m_bSetEnableExperience);
            Assert.Equal("profile-2", Input.GetSettings().Value.m_sActiveProfileId);
        } finally {
            Input.OnActiveProfileEvent -= fHandler;
        }
    }

    [Fact]
    public void Effects_TheCatalogueLoadsWithItsBackReferences() {
        Effects oEffects = Tools.JsonToObject<Effects>(Input.GetEffects("en"));
        Effect oEngine = oEffects.effects.Single(o => o.Name == "Engine");
        // AfterJsonLoad links children back to their effect; the Same checks test that link, which
        // the JSON alone does not set.
        oEngine.AfterJsonLoad();
        Parameter oGroup = oEngine.Parameters.Single(o => o.Type == (int)Parameter.eParameterType.Group);
        Assert.Same(oEngine, oGroup.Group.Parameters.Single().Effect);
        Assert.Equal("10", oGroup.Group.Parameters.Single().DefaultValue);
        Assert.Equal(new[] { "Rumble", "Pulse" }, oEngine.Generators.Select(o => o.Name));
        Assert.Same(oEngine, oEngine.Intentions.Single().Effect);
        Assert.Equal(2, oEngine.Intentions.Single().TriggerActions.Count);
    }

    [Fact]
    public void InputEvents_ReachInputEventAsMappingsWithTheirNames() {
        var cRaised = new BlockingCollection<KeyValuePair<int, InputMapping>[]>();
        EventHandler<KeyValuePair<int, InputMapping>[]> fHandler = (o, aInputs) => cRaised.Add(aInputs);
        Input.InputEvent += fHandler;
        // Events are only reported between Start and Stop.
        Input.Start();
        try {
            InputDeviceApiBindings.SendEvents(
                new InputDeviceEventManaged { m_nInstanceId = 7, m_eType = EventType.eKeyboard, m_nControlId = 65, m_nValue = 1 },
                new InputDeviceEventManaged { m_nInstanceId = 7, m_eType = EventType.eKeyboard, m_nControlId = 66, m_nValue = 0 },
                new InputDeviceEventManaged { m_nInstanceId = 8, m_eType = EventType.eButton, m_nControlId = 3, m_nValue = 1 });
            KeyValuePair<int, InputMapping>[] aInputs = Wait(cRaised);
            // Three events are sent but only two keys come back, for instances 7 and 8; the
            // release (value 0) of control 66 is expected to produce no entry.
            Assert.Equal(new[] { 7, 8 }, aInputs.Select(o => o.Key));
            Assert.Equal("A", aInputs[0].Value.KeyName);
            Assert.Equal("Keyboard: A", BindingInput.InputString(aInputs[0].Value, null));
            Assert.Equal("Joystick: Button 3", BindingInput.InputString(EventType.eButton, 3));
            // The joined string puts the button before the key, in the opposite order to the list
            // passed in.
            Assert.Equal("Joystick: Button 3+Keyboard: A", Input.InputString(aInputs.Select(o => o.Value).ToList(), null));

            var oHat = new InputMapping { EventType = (int)EventType.eHat, AxisUsageType = (int)AxisUsageType.eNormal };
            // Hat 2 with the RightUp sub-control is labelled "Hat 2 (Up/Right)".
            oHat.SetHatControlId(2);
            oHat.SetHatSubControlId((int)JoystickHat.eHatRightUp);
            Assert.Equal("Joystick: Hat 2 (Up/Right)", BindingInput.InputString(oHat, null));

            Input.Stop();
            InputDeviceApiBindings.SendEvents(new InputDeviceEventManaged { m_eType = EventType.eKeyboard, m_nControlId = 65, m_nValue = 1 });
            // After Stop, nothing is raised within 500 ms.
            Assert.False(cRaised.TryTake(out aInputs, 500));
        } finally {
            Input.InputEvent -= fHandler;
        }
    }

    [Fact]
    public void Devices_AddedAndRemovedAreReportedAndMarkedMissing() {
        var cRaised = new BlockingCollection<int[]>();
        EventHandler<Dictionary<int, InputDeviceIdentificationManaged>> fHandler = (o, cDevices) => cRaised.Add(cDevices.Keys.ToArray());
        Input.DevicesUpdatedEvent += fHandler;
        var oDevice = new Device(1, "Stick", 0x044F, 0xB10A);
        try {
            InputDeviceApiBindings.ConnectDevice(new InputDeviceIdentificationManaged { m_nInstanceId = 3, m_sName = "Stick", m_nVendor = 0x044F, m_nProduct = 0xB10A, m_eInputDeviceType = InputDeviceType.INPUT_DEVICE_JOYSTICK });
            // DevicesUpdatedEvent carries the current devices keyed by instance id; after the
            // disconnect the dictionary is empty.
            Assert.Equal(new[] { 3 }, Wait(cRaised));
            Assert.Equal("Stick", Input.GetDevices()[3].m_sName);
            Assert.Equal("Joystick1", BindingInput.GetDeviceLabel(EventType.eButton, oDevice));

            InputDeviceApiBindings.DisconnectDevice(3);
            Assert.Empty(Wait(cRaised));
            // Once the stick is gone, the same profile device's label gains the warning prefix.
            Assert.Equal("⚠ Joystick1", BindingInput.GetDeviceLabel(EventType.eButton, oDevice));
        } finally {
            Input.DevicesUpdatedEvent -= fHandler;
        }
    }

    [Fact]
    public void VuMeter_ReadingsReachVuMeterEventWhileTheMeterRuns() {
        var cRaised = new BlockingCollection<BindingInput.VuMeter[]>();
        EventHandler<BindingInput.VuMeter[]> fHandler = (o, aMeters) => cRaised.Add(aMeters);
        Input.VuMeterEvent += fHandler;
        var oReading = new telneno.VuMeter.VuMeterCallbackDataManaged {
            m_dValue = 0.25,
            m_cEventIntentionMapping = new List<telneno.VuMeter.EventIntentionMapping> {
                new telneno.VuMeter.EventIntentionMapping { m_nEffectId = 1, m_sProfileId = "p" },
                new telneno.VuMeter.EventIntentionMapping { m_nEffectId = 2, m_sProfileId = "p", m_sGroupId = "g" } },
        };
        try {
            Input.SetVuMeter(true);
            Assert.True(BindingInput.IsVuMeterActive());
            InputDeviceApiBindings.SendVuMeter(oReading);
            BindingInput.VuMeter[] aMeters = Wait(cRaised);
            // One meter is expected for each EventIntentionMapping in the reading, each carrying
            // the reading's value, 0.25.
            Assert.Equal(new[] { 1, 2 }, aMeters.Select(o => o.EventIntentions.m_nEffectId));
            Assert.All(aMeters, o => Assert.Equal(0.25, o.Value));

            Input.SetVuMeter(false);
            InputDeviceApiBindings.SendVuMeter(oReading);
            // With the meter off, the same reading raises nothing within 500 ms.
            Assert.False(cRaised.TryTake(out aMeters, 500));
        } finally {
            Input.VuMeterEvent -= fHandler;
        }
    }

    [Fact]
    public void AdaptiveGaming_IsSetAndReadThroughTheInputModeHelper() {
        // The helper finds the mode program through this registry path, which points next to the
        // test binaries; the stub service starts in mode "1".
        MRegistry.SetLocalMachineRegistryValue(@"SOFTWARE\TELNENO\InputModeControl", "InstallPath", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "InputModeControl.exe"));
        using (var oService = new MotionEngineService("1")) {
            Assert.False(BindingInput.IsAdaptiveGamingActive());
            Assert.Equal(ExitCode.Success, BindingInput.SetAdaptiveGaming(true));
            // Turning adaptive gaming on sets the service to "3" and also makes the VU meter
            // active; turning it off sets "1".
            Assert.Equal("3", oService.Mode);
            Assert.True(BindingInput.IsAdaptiveGamingActive());
            Assert.True(BindingInput.IsVuMeterActive());

            Assert.Equal(ExitCode.Success, BindingInput.SetAdaptiveGaming(false));
            Assert.Equal("1", oService.Mode);
            Assert.False(BindingInput.IsAdaptiveGamingActive());
        }
    }
}
