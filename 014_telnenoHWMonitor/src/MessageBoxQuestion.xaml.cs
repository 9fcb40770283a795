using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Media.Imaging;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Logique d'interaction pour MessageBoxQuestion.xaml
    /// </summary>
    public partial class MessageBoxQuestion
    {
        /// <summary>
        /// Stays Cancel when the window is closed without either button, so callers must not treat
        /// anything other than Yes as No.
        /// </summary>
        private MessageBoxResult oResult = MessageBoxResult.Cancel;

        public MessageBoxQuestion(string sMessage, string sTitle, MessageBoxImage eImage, string sYes, string sNo)
        {
            InitializeComponent();

            Title = sTitle;
            m_oDescription.Text = sMessage;
            // Only Asterisk, Error and Warning get an icon; any other value, including
            // Information, leaves the image empty.
            switch (eImage)
            {
                case MessageBoxImage.Asterisk:
                    m_oImage.Source = new BitmapImage(new System.Uri("pack://application:,,,/syvoRix;component/Resources/i.png"));
                    break;
                case MessageBoxImage.Error:
                    m_oImage.Source = new BitmapImage(new System.Uri("pack://application:,,,/syvoRix;component/Resources/X.png"));
                    break;
                case MessageBoxImage.Warning:
                    m_oImage.Source = new BitmapImage(new System.Uri("pack://application:,,,/syvoRix;component/Resources/!.png"));
                    break;
            }
            m_oNo.Content = sNo;
            m_oYes.Content = sYes;
        }

        /// <summary>
        /// Result of message
        /// </summary>
        public MessageBoxResult Result => oResult;

        /// <summary>
        /// Show Quesion message
        /// </summary>
        /// <param name="sMessage"></param>
        /// <param name="sTitle"></param>
        /// <param name="eImage"></param>
        /// <param name="sYes"></param>
        /// <param name="sNo"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string sMessage, string sTitle, MessageBoxImage eImage, string sYes = "Yes", string sNo = "No")
        {
            MessageBoxQuestion oMsg = new MessageBoxQuestion(sMessage, sTitle, eImage, sYes, sNo);
            oMsg.ShowDialog();
            return oMsg.Result;
        }

        /// <summary>
        /// Show Question message but do not care about status
        /// </summary>
        /// <param name="sMessage"></param>
        /// <param name="sYes"></param>
        /// <param name="sNo"></param>
        /// <returns></returns>
        public static MessageBoxResult Show(string sMessage, string sYes = "Yes", string sNo = "No")
        {
            // Information has no icon mapped in the constructor, so this overload shows text and
            // buttons only.
            MessageBoxQuestion oMsg = new MessageBoxQuestion(sMessage, "TELNENO", MessageBoxImage.Information, sYes, sNo);
            oMsg.ShowDialog();
            return oMsg.Result;
        }

        /// <summary>
        /// On Ok click, end window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_oOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the dialog; the stored result, not DialogResult, tells
            // Yes from No because both buttons set it to true.
            oResult=MessageBoxResult.Yes;
            DialogResult = true;
        }

        /// <summary>
        /// On No click, end window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void m_oNo_Click(object sender, RoutedEventArgs e)
        {
            oResult = MessageBoxResult.No;
            // The No button is also IsCancel, so Escape runs this handler and yields No rather
            // than Cancel.
            DialogResult = true;
        }
    }
}
