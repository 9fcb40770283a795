/*
 * Builds the updater's yes-or-no prompt as a fixed-size, centered modal form that shows the
 * application's icon and name.
 */
using System.Drawing;
using System.Windows.Forms;

namespace telneno.MUpdater.OnDemand
{
    /// <summary>
    /// Builds the updater's windows, with the application's icon and name.
    /// </summary>
    public class OnDemandUIFactory
    {
        private readonly Icon m_oIcon;
        private readonly string m_sAppName;

        public OnDemandUIFactory(Icon oIcon, string sAppName)
        {
            m_oIcon = oIcon;
            m_sAppName = sAppName;
        }

        /// <summary>
        /// Asks whether to install the newer version: Yes or No.
        /// </summary>
        public DialogResult ShowUpdateAvailable(string sInstalledVersion, string sNewVersion)
        {
            // A form shown with ShowDialog is not disposed when it closes, so the using block
            // disposes it.
            using (Form oForm = new Form { Text = m_sAppName + " Update", Icon = m_oIcon, FormBorderStyle = FormBorderStyle.FixedDialog, MaximizeBox = false, MinimizeBox = false, StartPosition = FormStartPosition.CenterScreen, ClientSize = new Size(380, 110) })
            {
                // The new version comes first and the installed one in parentheses, for example
                // 2.1.0 (installed: 2.0.3).
                oForm.Controls.Add(new Label { Text = string.Format("A new version of {0} is available: {1} (installed: {2}).\r\nDownload and install it now?", m_sAppName, sNewVersion, sInstalledVersion), Location = new Point(12, 12), Size = new Size(356, 50) });
                // Each button's DialogResult closes the form and becomes ShowDialog's return
                // value. Closing through the title bar gives Cancel, which a caller testing for
                // Yes treats like No.
                oForm.Controls.Add(new Button { Text = "Yes", DialogResult = DialogResult.Yes, Location = new Point(212, 75) });
                oForm.Controls.Add(new Button { Text = "No", DialogResult = DialogResult.No, Location = new Point(293, 75) });
                return oForm.ShowDialog();
            }
        }
    }
}
