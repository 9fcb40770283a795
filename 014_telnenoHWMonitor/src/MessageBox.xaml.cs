using System;
using System.Windows;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Message box
    /// </summary>
    public partial class MessageBox : Window
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sMessage">Message</param>
        /// <param name="sTitle">Title</param>
        /// <param name="eImage">Image Type</param>
        public MessageBox(string sMessage, string sTitle, MessageBoxImage eImage)
        {
            InitializeComponent();

            this.Title = sTitle;
            m_oDescription.Text = sMessage;

            // Any other image type leaves the image empty.
            switch (eImage)
            {
                case MessageBoxImage.Error:
                    // Pack URIs load the icons from the named assembly's Resources folder.
                    m_oImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/syvoRix;component/Resources/X.png"));
                    break;
                case MessageBoxImage.Information:
                    m_oImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/syvoRix;component/Resources/i.png"));
                    break;
                case MessageBoxImage.Warning:
                    m_oImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/syvoRix;component/Resources/!.png"));
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Show the message box
        /// </summary>
        /// <param name="sMessage">Message</param>
        /// <param name="sTitle">Tytle</param>
        /// <param name="eImage">Image Type</param>
        public new static void Show(string sMessage, string sTitle, MessageBoxImage eImage)
        {
            // Modal and topmost. It blocks the caller until closed, so it must be called on a UI
            // thread.
            Window oWindow = new MessageBox(sMessage, sTitle, eImage);
            oWindow.Topmost = true;
            oWindow.ShowDialog();
        }
        /// <summary>
        /// show the message box with default image type
        /// </summary>
        /// <param name="sMessage">Message</param>
        public new static void Show(string sMessage)
        {
            // Defaults to the error icon and a fixed title.
            Window oWindow = new MessageBox(sMessage, "TELNENO", MessageBoxImage.Error);
            oWindow.Topmost = true;
            oWindow.ShowDialog();
        }
        /// <summary>
        /// validate the button click
        /// </summary>
        /// <param name="sender">Sender Object</param>
        /// <param name="e">Event Argument</param>
        private void m_oOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the modal window and ends ShowDialog.
            this.DialogResult = true;
        }
    }
}
