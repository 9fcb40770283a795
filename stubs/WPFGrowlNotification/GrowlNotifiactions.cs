// STAND-IN for WPFGrowlNotification (pop-up notifications for WPF), which is not served here, with
// the members that the HWMonitor's global view uses: a small window in the corner of the screen
// that lists the notifications added to it, each for a few seconds.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace WPFGrowlNotification;

public class Notification {
    public string Title { get; set; }
    public string Message { get; set; }
    public string ImageUrl { get; set; }
}

public class GrowlNotifiactions : Window {

    private static readonly TimeSpan SHOWN_FOR = TimeSpan.FromSeconds(6);

    private readonly ObservableCollection<Notification> m_cNotifications = new ObservableCollection<Notification>();
    private readonly StackPanel m_oList = new StackPanel();

    public GrowlNotifiactions() {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        Topmost = true;
        SizeToContent = SizeToContent.WidthAndHeight;
        Left = SystemParameters.WorkArea.Right - 320;
        Top = SystemParameters.WorkArea.Top + 10;
        Content = m_oList;
    }

    public bool Contains(string sTitle, string sMessage) {
        return m_cNotifications.Any(o => o.Title == sTitle && o.Message == sMessage);
    }

    public void AddNotification(Notification oNotification) {
        m_cNotifications.Add(oNotification);
        var oRow = new StackPanel { Orientation = Orientation.Horizontal, Width = 300, Margin = new Thickness(5) };
        if (!string.IsNullOrEmpty(oNotification.ImageUrl)) {
            oRow.Children.Add(new Image { Source = new BitmapImage(new Uri(oNotification.ImageUrl)), Width = 24, Height = 24, Margin = new Thickness(0, 0, 5, 0) });
        }
        oRow.Children.Add(new TextBlock { Text = oNotification.Title + "\n" + oNotification.Message, TextWrapping = TextWrapping.Wrap, Width = 265 });
        m_oList.Children.Add(oRow);
        Show();

        var oTimer = new DispatcherTimer { Interval = SHOWN_FOR };
        oTimer.Tick += (s, e) => {
            oTimer.Stop();
            m_cNotifications.Remove(oNotification);
            m_oList.Children.Remove(oRow);
            if (m_cNotifications.Count == 0) { Hide(); }
        };
        oTimer.Start();
    }
}
