using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows;

namespace telneno.InputDeviceMapper
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SetForegroundWindow(IntPtr hWnd);

        private const int SW_SHOW = 5;
        private const int SW_RESTORE = 9;

        [STAThread]
        public static void Main()
        {
            var oCurrent = System.Diagnostics.Process.GetCurrentProcess();

            // Counts processes with this name, started from the same executable, in the same user
            // session, the current one included. A count above one means another copy is already
            // running.
            var Processes = System.Diagnostics.Process.GetProcesses().Where(p => p.ProcessName == oCurrent.ProcessName && p.SessionId == oCurrent.SessionId && p.MainModule.FileName == oCurrent.MainModule.FileName);
            if (Processes.Count() > 1)
            {
                // Picks another process started from the same executable; the count above ensures
                // there is one.
                oCurrent = Processes.Where(p => p.MainModule.FileName == oCurrent.MainModule.FileName && p.Id != oCurrent.Id).First();

                ShowWindow(oCurrent.MainWindowHandle, SW_RESTORE);
                SetForegroundWindow(oCurrent.MainWindowHandle);

                // Ends here before any Application object exists, so the second copy opens no
                // window.
                App.Current?.Shutdown();
                return;
            }

            // Runs before the application is created, so the UI thread carries this name from the
            // start.
            Thread.CurrentThread.Name = "Main";

            App app = new();
            app.InitializeComponent();
            app.Run();
        }
    }
}
