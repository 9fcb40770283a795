using System;
using System.Collections.Generic;
using System.Management;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;

namespace telneno.Licensing
{
    public static class HardwareIdentifier
    {
        public class HardDisk
        {
            /// <summary>Drive of the disk, such as "C:".</summary>
            public String DeviceID;
            public String SerialNumber;
        }

        public class NetworkAdapterHardware
        {
            public String m_sVendorId;
            public String m_sDeviceId;
            public String m_sMacAddress;
        }

        /// <summary>
        /// One item per logical disk, with the serial number of its volume.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static List<HardDisk> GetHardDiskIdentifier()
        {
            var cHardDisks = new List<HardDisk>();

            using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT DeviceID, VolumeSerialNumber FROM Win32_LogicalDisk"))
                foreach (var baseObject in searcher.Get())
                {
                    cHardDisks.Add(new HardDisk { DeviceID = baseObject["DeviceID"]?.ToString(), SerialNumber = baseObject["VolumeSerialNumber"]?.ToString() });
                }

            return cHardDisks;
        }

        /// <summary>
        /// Physical adapters only. Vendor and device ids are the VEN_ and DEV_ parts of the Plug
        /// and Play id, such as 8086 and 15B8 in PCI\VEN_8086&amp;DEV_15B8&amp;...; an adapter
        /// without a MAC address is left out.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static List<NetworkAdapterHardware> GetNetworkAdapterHardware()
        {
            var cAdapters = new List<NetworkAdapterHardware>();

            using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT MACAddress, PNPDeviceID FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE"))
                foreach (var baseObject in searcher.Get())
                {
                    String sMacAddress = baseObject["MACAddress"]?.ToString();
                    String sPnpDeviceId = baseObject["PNPDeviceID"]?.ToString() ?? "";
                    if (!String.IsNullOrEmpty(sMacAddress))
                    {
                        cAdapters.Add(new NetworkAdapterHardware
                        {
                            m_sVendorId = Regex.Match(sPnpDeviceId, @"VEN_([0-9A-Fa-f]+)").Groups[1].Value,
                            m_sDeviceId = Regex.Match(sPnpDeviceId, @"DEV_([0-9A-Fa-f]+)").Groups[1].Value,
                            m_sMacAddress = sMacAddress,
                        });
                    }
                }

            return cAdapters;
        }
    }
}
