using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace telneno.HWMonitor
{
    /// <summary>
    /// The help of the suite, installed beside the program (the same file as the control panel's).
    /// </summary>
    public class Help
    {
        private const string HELP_FILE = @"Help\TelroLor\help.hta";
        private const string ERROR_HELP = "Cannot find help file, check installation.";

        private static readonly Help g_oInstance = new Help();

        private Help()
        {
        }

        public static Help Instance()
        {
            return g_oInstance;
        }

        /// <summary>
        /// Opens the help file through its file association, or says that it is missing.
        /// </summary>
        public void Start()
        {
            string sHelpFile = Path.Combine(AppContext.BaseDirectory, HELP_FILE);
            if (!File.Exists(sHelpFile))
            {
                MessageBox.Show(ERROR_HELP, "Help", MessageBoxImage.Error);
                return;
            }
            try
            {
                Process.Start(new ProcessStartInfo(sHelpFile) { UseShellExecute = true });
            }
            catch (Exception oException)
            {
                ErrorClass.GetInstance.Write(oException);
            }
        }
    }
}
