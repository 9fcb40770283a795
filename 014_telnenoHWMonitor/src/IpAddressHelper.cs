using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace telneno.HWMonitor
{
    public static class IpAddressHelper
    {
        /// <summary>
        /// True for a loopback address or one of this machine's own addresses.
        /// </summary>
        public static bool IsLocalAddress(IPAddress oAddress)
        {
            return IPAddress.IsLoopback(oAddress) || NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(oInterface => oInterface.GetIPProperties().UnicastAddresses)
                .Any(oUnicast => oUnicast.Address.Equals(oAddress));
        }
    }
}
