using System;
using System.Windows;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Every communication unit with its platforms, modules and actuators, as the connection tab of
    /// a platform's window shows one platform.
    /// </summary>
    public partial class GlobalConnecticView : Window
    {
        private ConnecticView m_oConnecticView;

        public GlobalConnecticView()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            m_oConnecticView = new ConnecticView(m_oTreeView);
            m_oConnecticView.Activate();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            m_oConnecticView?.Deactivate();
            m_oConnecticView?.Dispose();
        }
    }
}
