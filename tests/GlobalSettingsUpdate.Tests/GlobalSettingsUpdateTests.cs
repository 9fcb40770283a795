/*
 * Runs GlobalSettingsUpdate.exe in a fresh temp folder, with GLOBAL_SETTINGS_FILE pointed at
 * saved.json and the locale set per run. The option -s saves its JSON argument as given, and -m
 * migrates a motion configuration XML file to JSON and saves that. The tests read saved.json back
 * one line per save and compare exit codes with ProgramRunner.ExitStatus of the negative codes.
 */
using System.Text.Json;
using Xunit;

public class GlobalSettingsUpdateTests {

    private const string EXE = "GlobalSettingsUpdate.exe";

    /// <summary>
    /// Besides plain values, the XML holds a comment, a device without a Name, a latency that is
    /// not a number, and an empty ActuatorUsages, all edge cases for the migration.
    /// </summary>
    private const string MOTION_CONFIG =
        "<MotionConfig>" +
        "<Default MainLevel=\"0.5\" BufferLatencyMs=\"40\" ActuatorUsages=\"Full\" ActuatorStroke=\"100\" />" +
        "<ConfiguredDevices>" +
        "<Device Name=\"Speakers\" MainLevel=\"1\" BufferLatencyMs=\"fast\" />" +
        "<!-- a comment is not a device -->" +
        "<Device MainLevel=\"1\" />" +
        "<Device Name=\"Headset\" ActuatorStroke=\"50\" ActuatorUsages=\"\" />" +
        "</ConfiguredDevices>" +
        "</MotionConfig>";

    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string m_sDir = ProgramRunner.NewTempDir();

    private (int ExitCode, string[] Saved) Run(string sArguments, string sLocale = "C") {
        string sSaved = Path.Combine(m_sDir, "saved.json");
        // The program runs in m_sDir, so relative file names like config.xml are found there.
        // LC_ALL defaults to "C" unless a test passes another locale.
        var oRun = ProgramRunner.Run(EXE, sArguments, m_sDir, new Dictionary<string, string> { ["GLOBAL_SETTINGS_FILE"] = sSaved, ["LC_ALL"] = sLocale });
        // When nothing was saved, the result is an empty array.
        return (oRun.ExitCode, File.Exists(sSaved) ? File.ReadAllLines(sSaved) : new string[0]);
    }

    [Fact]
    public void SavesTheJsonGivenWithS() {
        var oRun = Run("-s '{\"Default\":{\"MainLevel\":0.7}}'");

        Assert.Equal(0, oRun.ExitCode);
        // The JSON is written unchanged on a single line.
        Assert.Equal(new[] { "{\"Default\":{\"MainLevel\":0.7}}" }, oRun.Saved);
    }

    [Fact]
    public void MigratesTheMotionConfigXmlAndSavesIt() {
        File.WriteAllText(Path.Combine(m_sDir, "config.xml"), MOTION_CONFIG);

        var oRun = Run("-m config.xml");

        Assert.Equal(0, oRun.ExitCode);
        JsonElement oSaved = JsonDocument.Parse(oRun.Saved.Single()).RootElement;
        JsonElement oDefault = oSaved.GetProperty("Default");
        // The default entry gets the Name "Default" and priority 0, and the XML attribute names
        // map to shorter JSON ones, such as BufferLatencyMs to BufferLatency.
        Assert.Equal("Default", oDefault.GetProperty("Name").GetString());
        Assert.Equal(0.5, oDefault.GetProperty("MainLevel").GetDouble());
        Assert.Equal(40, oDefault.GetProperty("BufferLatency").GetInt32());
        Assert.Equal(100, oDefault.GetProperty("ActuatorStroke").GetInt32());
        Assert.Equal("Full", oDefault.GetProperty("ActuatorUsage").GetString());
        Assert.Equal(0, oDefault.GetProperty("Priority").GetInt32());

        JsonElement[] aDevices = oSaved.GetProperty("Devices").EnumerateArray().ToArray();
        Assert.Equal(2, aDevices.Length);
        Assert.Equal("Speakers", aDevices[0].GetProperty("Name").GetString());
        Assert.Equal(1, aDevices[0].GetProperty("Priority").GetInt32());
        // "fast" is not a number, so the migrated device carries no BufferLatency.
        Assert.False(aDevices[0].TryGetProperty("BufferLatency", out _));
        // The comment and the nameless device are skipped, and their positions still count for the
        // priority.
        Assert.Equal("Headset", aDevices[1].GetProperty("Name").GetString());
        // Priority counts positions among the device children: Speakers 1, the comment 2, the
        // nameless device 3, Headset 4.
        Assert.Equal(4, aDevices[1].GetProperty("Priority").GetInt32());
        Assert.Equal(50, aDevices[1].GetProperty("ActuatorStroke").GetInt32());
        // An empty attribute is kept as an empty string.
        Assert.Equal("", aDevices[1].GetProperty("ActuatorUsage").GetString());
        Assert.False(aDevices[1].TryGetProperty("MainLevel", out _));

        // A machine whose locale writes "0,5" reads the file's numbers the same way.
        File.Delete(Path.Combine(m_sDir, "saved.json"));
        // The de_DE run must save exactly the lines the "C" run saved.
        Assert.Equal(oRun.Saved, Run("-m config.xml", "de_DE.UTF-8").Saved);
    }

    [Fact]
    public void HandlesEachPairInOrderAndStopsAtTheFirstFailure() {
        File.WriteAllText(Path.Combine(m_sDir, "config.xml"), "<MotionConfig><Default MainLevel=\"0.25\" /></MotionConfig>");

        var oRun = Run("-s '{\"n\":1}' -m config.xml -s '{\"n\":2}'");

        Assert.Equal(0, oRun.ExitCode);
        // Each pair saves in turn, one line each, in argument order.
        Assert.Equal(3, oRun.Saved.Length);
        Assert.Equal("{\"n\":1}", oRun.Saved[0]);
        Assert.Contains("\"MainLevel\":0.25", oRun.Saved[1]);
        Assert.Equal("{\"n\":2}", oRun.Saved[2]);

        File.Delete(Path.Combine(m_sDir, "saved.json"));
        // The missing file stops the run at -10, so neither the later -s nor the lone trailing -s
        // is handled.
        oRun = Run("-s '{\"n\":3}' -m missing.xml -s '{\"n\":4}' -s");
        Assert.Equal(ProgramRunner.ExitStatus(-10), oRun.ExitCode);
        Assert.Equal(new[] { "{\"n\":3}" }, oRun.Saved);
    }

    [Fact]
    public void AMissingFileGivesMinus10AndAFileThatIsNotXmlMinus11() {
        File.WriteAllText(Path.Combine(m_sDir, "notes.txt"), "not xml at all");

        Assert.Equal(ProgramRunner.ExitStatus(-10), Run("-m nothing-here.xml").ExitCode);
        var oRun = Run("-m notes.txt");
        // A file that exists but is not XML gives -11 and saves nothing.
        Assert.Equal(ProgramRunner.ExitStatus(-11), oRun.ExitCode);
        Assert.Empty(oRun.Saved);
    }
}
