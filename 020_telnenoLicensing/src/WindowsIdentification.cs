using System;
using System.Management;
using System.Runtime.Versioning;

namespace telneno.Licensing
{
    public static class WindowsIdentification
    {
        /// <summary>
        /// The machine SID is the SID of a local account without its last part, the account's
        /// relative id: S-1-5-21-A-B-C-500 gives S-1-5-21-A-B-C. Null when WMI lists no local
        /// account.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static String GetMachineSid()
        {
            using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT SID FROM Win32_UserAccount WHERE LocalAccount = TRUE"))
                foreach (var baseObject in searcher.Get())
                {
                    String sAccountSid = baseObject["SID"]?.ToString();
                    if (!String.IsNullOrEmpty(sAccountSid))
                    {
                        return sAccountSid.Substring(0, sAccountSid.LastIndexOf('-'));
                    }
                }

            return null;
        }
    }
}
