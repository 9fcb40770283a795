using System.Reflection;
using System.Windows.Forms;
using DevicePanelUI;
using Microsoft.Win32;

/// <summary>
/// Starts DevicePanelUI from its Main in an application domain of its own (so its entry assembly
/// is DevicePanelUI.exe), while a timer on its UI thread plays the user: it closes each message box,
/// keeping its text, and runs the scenario's steps in turn; the last step done, it closes the window.
/// A scenario is a static method of PanelTests that takes the driver and queues the steps.
/// </summary>
public class PanelDriver {

    public const string MOTION_SERVICE = "/usr/share/TELNENO/MotionService/telveroService64.dll";
    public const string UNINSTALL = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\MotionCore";
    public const string MOTION_CORE = @"SOFTWARE\TELNENO\Motion Core";

    private readonly Queue<Func<bool>> m_cSteps = new Queue<Func<bool>>();
    private readonly List<string> m_cMessages = new List<string>();
    private readonly DateTime m_dtDeadline = DateTime.UtcNow.AddSeconds(60);
    private bool m_bInStep;
    private int m_nQuietTicks;

    /// <summary>
    /// The machine as a panel run sees it: a settings folder of its own, the motion service
    /// stand-in installed where the wrapper loads it, Motion Core installed, the updater off.
    /// Registry values are written through the library's helper, which closes the key: only then
    /// does Mono write it to disk, where the panel's domain reads it.
    /// </summary>
    public static string NewMachine(string sDevices) {
        string sDir = ProgramRunner.NewTempDir();
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(sDir, "data"));
        Environment.SetEnvironmentVariable("TELVERO_DEVICES", Path.Combine(sDir, "devices.txt"));
        File.WriteAllText(Path.Combine(sDir, "devices.txt"), sDevices);
        Directory.CreateDirectory(Path.GetDirectoryName(MOTION_SERVICE));
        // Replaced, not overwritten: a run earlier in this process still maps the old file.
        File.Delete(MOTION_SERVICE);
        File.Copy(Path.Combine(ProgramRunner.StubsBin, "libtelveroService64.so"), MOTION_SERVICE);
        Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall").Dispose();
        telneno.MRegistry.SetLocalMachineRegistryValue(UNINSTALL, "DisplayName", "Motion Core");
        telneno.MRegistry.SetLocalMachineRegistryValue(UNINSTALL, "DisplayVersion", "1.2.0");
        telneno.MRegistry.SetLocalMachineRegistryValue(MOTION_CORE, "UpdaterDisabled", 1);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TELNENO\System Monitor", false);
        Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\TELNENO\MotionService", false);
        return sDir;
    }

    public static string ConfigFile => Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "TELNENO", "Settings", "telveroMotionConfig.xml");

    /// <summary>
    /// Runs the panel with the scenario; returns the texts of the message boxes it closed.
    /// </summary>
    public static string[] Run(string sScenario) {
        AppDomain oDomain = AppDomain.CreateDomain("DevicePanelUI", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
        try {
            oDomain.SetData("scenario", sScenario);
            oDomain.DoCallBack(Install);
            oDomain.ExecuteAssembly(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DevicePanelUI.exe"));
            if (oDomain.GetData("error") is string sError) {
                throw new Xunit.Sdk.XunitException(sError);
            }
            return (string[])oDomain.GetData("messages");
        } finally {
            AppDomain.Unload(oDomain);
        }
    }

    private static void Install() {
        var oDriver = new PanelDriver();
        typeof(PanelTests).GetMethod((string)AppDomain.CurrentDomain.GetData("scenario")).Invoke(null, new object[] { oDriver });
        var oTimer = new System.Windows.Forms.Timer { Interval = 50 };
        oTimer.Tick += (s, e) => oDriver.Tick();
        oTimer.Start();
    }

    public MainForm Form => Application.OpenForms.OfType<MainForm>().FirstOrDefault();

    /// <summary>Texts of the message boxes closed so far.</summary>
    public IReadOnlyList<string> Messages => m_cMessages;

    public T Get<T>(string sField) => (T)typeof(MainForm).GetField(sField, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);

    public PanelDriver Do(Action fAction) {
        m_cSteps.Enqueue(() => { fAction(); return true; });
        return this;
    }

    public PanelDriver WaitFor(Func<bool> fCondition) {
        m_cSteps.Enqueue(fCondition);
        return this;
    }

    private void Tick() {
        foreach (Form oBox in Application.OpenForms.Cast<Form>().Where(o => o.GetType().Name == "MessageBoxForm").ToList()) {
            m_cMessages.Add(oBox.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(oBox) as string ?? oBox.Text);
            oBox.Close();
            m_nQuietTicks = 0;
        }
        AppDomain.CurrentDomain.SetData("messages", m_cMessages.ToArray());
        // Steps run once two ticks in a row saw no message box: the code that showed it has
        // then gone on, and the window has finished loading.
        if (m_bInStep || Form == null || !Form.Visible || ++m_nQuietTicks < 3) {
            return;
        }

        // The steps run outside the timer's handler: Mono does not fire a timer again while its
        // handler runs, and a step may open a modal window.
        m_bInStep = true;
        Form.BeginInvoke(new Action(RunSteps));
    }

    private void RunSteps() {
        try {
            while (m_cSteps.Count > 0 && m_cSteps.Peek()()) {
                m_cSteps.Dequeue();
            }
            if (m_cSteps.Count == 0) {
                Form?.Close();
            } else if (DateTime.UtcNow > m_dtDeadline) {
                throw new TimeoutException("The scenario did not finish; messages: " + string.Join(" | ", m_cMessages));
            }
        } catch (Exception e) {
            AppDomain.CurrentDomain.SetData("error", (e as TargetInvocationException)?.InnerException?.ToString() ?? e.ToString());
            m_cSteps.Clear();
            Form?.Close();
        } finally {
            m_bInStep = false;
        }
    }
}
