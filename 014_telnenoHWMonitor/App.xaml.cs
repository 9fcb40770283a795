using System.Windows;

namespace telneno.HWMonitor
{
    public partial class App : Application
    {
    }
}
