/*
 * Collects machine data on Windows and serializes it as XML strings. GetMachineIdentification
 * builds an Identification document with the Windows SID, the serial of the disk holding the
 * system directory, one Adapter per network adapter and an optional install date; its element and
 * attribute names are the ones GenerateUdid.Generate reads to derive the device id.
 * GetAdditionalData queries WMI for descriptive data (OS, memory, BIOS serial, computer model,
 * graphics and sound adapters) under an AdditionalData root. Both methods rethrow any failure as
 * an Exception whose message starts with a prefix naming the method's context.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;
using System.Xml;

namespace telneno.Licensing
{
    public static class MachineIdentification
    {
        /// <summary>
        /// Kilobytes per gigabyte (1024 × 1024); TotalVisibleMemorySize from Win32_OperatingSystem
        /// is reported in kilobytes.
        /// </summary>
        private const double GIGABYTES_TO_KILOBYTES = 1048576.0;

        #region Machine identification

        /// <summary>
        /// SupportedOSPlatform makes platform analyzers warn about calls that are not guarded for
        /// Windows. A non-null cAdapter replaces the hardware query, and a non-blank sLogFilePath
        /// adds the install-date element.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static String GetMachineIdentification(List<HardwareIdentifier.NetworkAdapterHardware> cAdapter = null, String sLogFilePath = "")
        {
            try
            {
                // Takes the drive letter and colon, for example "C:" from "C:\", to match against
                // the disk DeviceID values below. Outside Windows there is no system directory:
                // the system lives on the root file system, "/".
                String sInstalledDrive = Environment.SystemDirectory.Length > 0 ? Path.GetPathRoot(Environment.SystemDirectory)[..2] : "/";

                // generate document
                var document = new XmlDocument();

                // add identification node
                var identificationElement = document.CreateElement("Identification");
                // Identification is the document's single root; every other element is appended
                // under it.
                document.AppendChild(identificationElement);

                // get windows identifier
                var windowsIdentifierElement = document.CreateElement("Windows");
                XmlHelper.AddAttribute(document, windowsIdentifierElement, "Sid", WindowsIdentification.GetMachineSid());
                identificationElement.AppendChild(windowsIdentifierElement);

                // DeviceID must equal the drive string exactly, e.g. "C:"; no match writes no
                // HardDisk element, and several matches write one element each.
                foreach (var cHardDisk in HardwareIdentifier.GetHardDiskIdentifier().Where(h => h.DeviceID == sInstalledDrive))
                {
                    var hardDiskIdentifierElement = document.CreateElement("HardDisk");
                    XmlHelper.AddAttribute(document, hardDiskIdentifierElement, "Serial", cHardDisk.SerialNumber);
                    identificationElement.AppendChild(hardDiskIdentifierElement);
                }

                var networkAdaptersElement = document.CreateElement("Network");
                // Only null triggers the hardware query; an empty list yields an empty Network
                // element.
                foreach (var adapter in cAdapter ?? HardwareIdentifier.GetNetworkAdapterHardware())
                {
                    //add attribute to network node
                    var adapterElement = document.CreateElement("Adapter");
                    XmlHelper.AddAttribute(document, adapterElement, "VendorId", adapter.m_sVendorId);
                    XmlHelper.AddAttribute(document, adapterElement, "ProductId", adapter.m_sDeviceId);
                    XmlHelper.AddAttribute(document, adapterElement, "MacAddress", adapter.m_sMacAddress);
                    //Add network card node to networkAdaptersElement
                    networkAdaptersElement.AppendChild(adapterElement);
                }
                // Network is appended even when it has no Adapter children.
                identificationElement.AppendChild(networkAdaptersElement);

                // create install date
                if (!String.IsNullOrWhiteSpace(sLogFilePath))
                {
                    var telnenoInstallDataElement = document.CreateElement("TELNENO");
                    // The creation time is read in UTC so the string does not depend on the
                    // machine's time zone.
                    XmlHelper.AddAttribute(document, telnenoInstallDataElement, "InstallDate", File.GetCreationTimeUtc(sLogFilePath).ToString("yyyy-MM-ddTHH:mm:ssZ"));
                    identificationElement.AppendChild(telnenoInstallDataElement);
                }

                // No XML declaration node was added, so the returned string starts at the
                // Identification element.
                return document.InnerXml;
            }
            catch (Exception ex)
            {
                // Any failure, including one from a helper, reaches the caller as a plain
                // Exception carrying the original message after this prefix.
                throw new Exception(String.Format("Machine identification exception: {0}", ex.Message));
            }
        }

        #endregion

        #region Additional data

        /// <summary>
        /// Single-valued queries keep only their first result. A failure on one graphics or sound
        /// adapter drops only that adapter, while a failure anywhere else aborts the whole method.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static string GetAdditionalData()
        {
            try
            {
                // generate document
                var document = new XmlDocument();

                // add additional data node
                var additionalDataElement = document.CreateElement("AdditionalData");
                document.AppendChild(additionalDataElement);

                // get windows metadata
                var windowsElement = document.CreateElement("Windows");
                // Hardware gathers attributes from three separate queries, so it is appended only
                // after all of them have run.
                var hardwareElement = document.CreateElement("Hardware");

                // computer name
                XmlHelper.AddAttribute(document, windowsElement, "ComputerName", Environment.MachineName);

                // operating system version and architecture
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Caption,OSArchitecture,Version,TotalVisibleMemorySize,SystemDrive FROM Win32_OperatingSystem"))
                    foreach (var baseObject in searcher.Get())
                    {
                        // ?.ToString() yields null instead of throwing when WMI returns no value
                        // for a property.
                        XmlHelper.AddAttribute(document, windowsElement, "Name", baseObject["Caption"]?.ToString());
                        XmlHelper.AddAttribute(document, windowsElement, "Version", baseObject["Version"]?.ToString());
                        XmlHelper.AddAttribute(document, windowsElement, "Architecture", baseObject["OSArchitecture"]?.ToString());

                        // get memory size
                        var iTotalMemoSize = (UInt64)baseObject["TotalVisibleMemorySize"];
                        // E.g. 8388608 KB / 1048576 gives 8.00 after rounding to two places, and
                        // adding 0.5 writes "8.5 GB"; String.Format uses the current culture's
                        // decimal separator.
                        var dGBSize = Math.Round(iTotalMemoSize / GIGABYTES_TO_KILOBYTES, 2) + .5;
                        XmlHelper.AddAttribute(document, hardwareElement, "Memory", String.Format("{0} GB", dGBSize));

                        // Only the first operating-system object is used.
                        break;
                    }

                // bios serial number
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT SerialNumber FROM Win32_BIOS"))
                    foreach (var baseObject in searcher.Get())
                    {
                        XmlHelper.AddAttribute(document, hardwareElement, "Serial", baseObject["SerialNumber"]?.ToString());

                        break;
                    }

                // motherboard data
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Model,Manufacturer FROM Win32_ComputerSystem"))
                    foreach (var baseObject in searcher.Get())
                    {
                        XmlHelper.AddAttribute(document, hardwareElement, "Manufacturer", baseObject["Manufacturer"]?.ToString());
                        XmlHelper.AddAttribute(document, hardwareElement, "Model", baseObject["Model"]?.ToString());

                        break;
                    }

                // graphics adapters
                var graphicsAdaptersElement = document.CreateElement("GraphicsAdapters");
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Name, VideoProcessor, VideoModeDescription FROM Win32_VideoController"))
                    foreach (var baseObject in searcher.Get())
                    {
                        // A failure on one graphics adapter skips only that adapter; AppendChild
                        // runs last, so a half-built element is never added.
                        try
                        {
                            var adapterElement = document.CreateElement("Adapter");

                            XmlHelper.AddAttribute(document, adapterElement, "Name", baseObject["Name"]?.ToString());
                            XmlHelper.AddAttribute(document, adapterElement, "VideoProcessor", baseObject["VideoProcessor"]?.ToString());
                            XmlHelper.AddAttribute(document, adapterElement, "VideoModeDescription", baseObject["VideoModeDescription"]?.ToString());

                            graphicsAdaptersElement.AppendChild(adapterElement);
                        }
                        catch (Exception) { }
                    }

                // sound adapters
                var soundAdaptersElement = document.CreateElement("SoundsAdapters");
                using (var searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT Manufacturer, Name FROM Win32_SoundDevice"))
                    foreach (var baseObject in searcher.Get())
                    {
                        // Same per-adapter handling as the graphics loop.
                        try
                        {
                            var adapterElement = document.CreateElement("Adapter");

                            XmlHelper.AddAttribute(document, adapterElement, "Name", baseObject["Name"]?.ToString());
                            XmlHelper.AddAttribute(document, adapterElement, "Manufacturer", baseObject["Manufacturer"]?.ToString());

                            soundAdaptersElement.AppendChild(adapterElement);
                        }
                        catch (Exception) { }
                    }

                // Children are appended in this fixed order only after every query has finished
                // without an uncaught error.
                additionalDataElement.AppendChild(windowsElement);
                additionalDataElement.AppendChild(hardwareElement);
                additionalDataElement.AppendChild(graphicsAdaptersElement);
                additionalDataElement.AppendChild(soundAdaptersElement);

                return document.InnerXml;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Additional data exception: {0}", ex.Message));
            }
        }

        #endregion
    }
}
