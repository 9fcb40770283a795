/*
 * Starts the panel: each error reported through MError opens a message box with the error's
 * message, or the exception's message when that is empty, and MainForm then runs the message loop.
 */
using System;
using System.Windows.Forms;
using Dev.Base;

namespace DevicePanelUI
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // Errors reported through MError are shown to the user.
            MError.RegisterHandler(oArgs => MessageBox.Show(string.IsNullOrEmpty(oArgs.Message) ? oArgs.Exception?.Message : oArgs.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error));

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
