#pragma warning disable CS1591

using System.Linq;

namespace telneno.AdaptiveGamingConfigurator {
    
    
    /// <summary>
    /// App
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public class App : System.Windows.Application {
        
        private const int SW_SHOW = 5;
        
        private const int SW_RESTORE = 9;
        
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(nint hWnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern nint SetForegroundWindow(nint hWnd);
        
        public App() {
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(this.OnDispatcherUnhandledException);
            System.AppDomain.CurrentDomain.UnhandledException += new System.UnhandledExceptionEventHandler(this.OnDomainUnhandledException);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main(string[] aArgs) {
            try {
                AsyncLogging.Configure("log4net");

                System.Diagnostics.Process oCurrent = System.Diagnostics.Process.GetCurrentProcess();
                string sProcessName = oCurrent.ProcessName.Replace(".vshost", "");
                System.Diagnostics.Process oProcess = System.Diagnostics.Process.GetProcesses().FirstOrDefault(
                    x => (x.SessionId == oCurrent.SessionId) && ((x.ProcessName == sProcessName) || (x.ProcessName == oCurrent.ProcessName) || (x.ProcessName == oCurrent.ProcessName + ".vshost")) && (x.Id != oCurrent.Id));

                if (oProcess == null)
                {
                    try
                    {
                        AsyncLogging.LogInfoAsync("Application start");

                        System.Threading.Thread.CurrentThread.Name = "Main";
                        System.Windows.Controls.Control.IsTabStopProperty.OverrideMetadata(typeof(System.Windows.Controls.Control), new System.Windows.FrameworkPropertyMetadata(false));

                        telneno.AdaptiveGamingConfigurator.App app = new telneno.AdaptiveGamingConfigurator.App();
                        MainWindow oMainWindow = new MainWindow();

                        telneno.AdaptiveGamingConfigurator.MainWindow.HandleParameter(aArgs);

                        app.Run(oMainWindow);
                    }
                    catch (System.Exception oEx)
                    {
                        AsyncLogging.LogErrorAsync(oEx, "Error while starting application");
                    }
                }
                else
                {
                    try
                    {
                        AsyncLogging.LogInfoAsync("Application already start");

                        ShowWindow(oProcess.MainWindowHandle, SW_RESTORE);
                        SetForegroundWindow(oProcess.MainWindowHandle);
                    }
                    catch (System.Exception oEx)
                    {
                        AsyncLogging.LogErrorAsync(oEx, "Error while showing running process window");
                    }
                }

                if (oProcess != null && aArgs.Length > 0)
                {
                    try
                    {
                        AsyncLogging.LogInfoAsync("Argument " + string.Join(", ", aArgs));
                        UnsafeNative.SendMessage(oProcess.MainWindowHandle, string.Join(" ", aArgs));
                    }
                    catch (System.Exception oEx)
                    {
                        AsyncLogging.LogErrorAsync(oEx, "Error while sending message to running process");
                    }
                }
            }
            catch (System.Exception oEx)
            {
                AsyncLogging.LogErrorAsync(oEx, "Critical Exception on start");
            }
        }

        private void OnDispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs oEx)
        {
            AsyncLogging.LogErrorAsync(oEx.Exception, "DispatcherUnhandledException");
            oEx.Handled = true;
        }

        private void OnDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs oEx)
        {
            AsyncLogging.LogErrorAsync((System.Exception)oEx.ExceptionObject, "DomainUnhandledException");
        }
    }
}
