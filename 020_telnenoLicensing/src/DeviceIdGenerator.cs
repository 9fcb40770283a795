/*
 * Turns a machine-identification XML string into a 40-character hexadecimal device id.
 * GenerateUdid.Generate reads the root's child elements and adds the Windows SID, hard-disk
 * serials and sorted network-adapter identifiers to a DeviceIdGenerator, which keeps a list of
 * strings per EnumProductId. DeviceIdGenerator.GenerateUdid then writes every stored list in enum
 * order, with '-' and ':' removed, and returns the SHA-1 hash of that text. Both the enum order
 * and each list's insertion order feed the hash, so the same values added in another order give
 * another id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace telneno.Licensing
{
    // generate the udid
    internal class DeviceIdGenerator
    {
        /// <summary>
        /// The numeric values fix the order in which GenerateUdid concatenates values, because
        /// Enum.GetValues returns members sorted by value.
        /// </summary>
        public enum EnumProductId
        {
            eSOFTWARE_ID = 0,
            eHARD_DISK_SERIAL_NUMBER = 1,
            eCPU_SERIAL_NUMBER = 2,
            eSD_CARD_SERIAL_NUMBER = 3,
            eNETWORK_VENDOR_ID = 4,
            eNETWORK_PRODUCT_ID = 5,
            eNETWORK_MAC_ADDRESS = 6,
            eTELNENO_INSTALL_DATE = 7,
            ePRODUCT_ID_COUNT = 8,
        }

        /// <summary>
        /// One list per key; AddValue appends to it, so a key can hold several values, such as one
        /// per disk or adapter, in insertion order.
        /// </summary>
        readonly Dictionary<EnumProductId, List<string>> m_cProductInfo;

        public DeviceIdGenerator ()
        {
            m_cProductInfo = new Dictionary<EnumProductId, List<string>> ();
        }

        public string GenerateUdid ()
        {
            using (MemoryStream cMemoryStream = new MemoryStream ())
            using (StreamWriter cStreamWriter = new StreamWriter (cMemoryStream))
            {
                foreach (EnumProductId eProductId in Enum.GetValues (typeof (EnumProductId)))
                {
                    if (m_cProductInfo.ContainsKey (eProductId))
                    {
                        // A key's strings are joined with no separator, split on '-' and ':', and
                        // rejoined, which removes those characters; e.g. MACs "00:1A" and "2B-3C"
                        // become "001A2B3C".
                        cStreamWriter.Write (String.Join (null, String.Join (null, m_cProductInfo[eProductId]).Split ('-', ':')));
                    }
                }

                // Flush the stream
                cStreamWriter.Flush ();

                // Reset the position of the stream
                cMemoryStream.Position = 0;

                String sData = System.Text.Encoding.UTF8.GetString (cMemoryStream.GetBuffer (), 0, (int) cMemoryStream.Length);
                SHA1CryptoServiceProvider cSHA1CryptoServiceProvider = new SHA1CryptoServiceProvider ();
                // ComputeHash reads from the stream's current position, which is why the writer
                // was flushed and the position reset to 0 first; BitConverter.ToString gives
                // uppercase hex pairs joined by '-', and removing the dashes leaves 40 characters
                // for the 20-byte digest.
                return BitConverter.ToString (cSHA1CryptoServiceProvider.ComputeHash (cMemoryStream)).Replace ("-", "");
            }
        }

        /// <summary>
        /// Appends rather than replaces: duplicates are kept and each is hashed, and call order
        /// decides a value's place in the list.
        /// </summary>
        public void AddValue (EnumProductId eKey, string sValue)
        {
            if (m_cProductInfo.ContainsKey (eKey))
            {
                // The value is present update the value
                (m_cProductInfo[eKey]).Add (sValue);
            }
            else
            {
                // The value is not present add a new value
                m_cProductInfo.Add (eKey, new List<string> () { sValue });
            }
        }

        /// <summary>
        /// Returns null when nothing was added for the key; an index past the end of the key's list
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public string GetValue (EnumProductId eKey, int nListIndex)
        {
            if (m_cProductInfo.ContainsKey (eKey))
            {
                return m_cProductInfo[eKey][nListIndex];
            }
            else
            {
                return null;
            }
        }
    }

    public static class GenerateUdid
    {
        /// <summary>
        /// Keeps one adapter's three attributes together so adapters sort as units before their
        /// values are spread over three keys.
        /// </summary>
        public struct HardwareIdentifier
        {
            public string sVendorId;
            public string sProductId;
            public string sMacAddr;
        }

        /// <summary>
        /// Only direct children of the root are read, and elements whose name matches no case add
        /// nothing. Malformed XML makes Parse throw, and a missing attribute makes .Value throw
        /// NullReferenceException; either way no id is returned.
        /// </summary>
        public static string Generate (string sMachineIdentification)
        {
            DeviceIdGenerator cDeviceIdGenerator = new DeviceIdGenerator ();

            // get the collection of elements (each of which is an identifier)
            foreach (var cElement in System.Xml.Linq.XDocument.Parse (sMachineIdentification).Root.Elements ())
            {
                // select Hardware Identifier based on its name
                switch (cElement.Name.ToString ())
                {
                    case "Windows":
                        {
                            cDeviceIdGenerator.AddValue (DeviceIdGenerator.EnumProductId.eSOFTWARE_ID, cElement.Attribute ("Sid").Value);
                        }
                        break;

                    case "HardDisk":
                        {
                            // Each HardDisk element appends another serial, so several disks are
                            // hashed in document order.
                            cDeviceIdGenerator.AddValue (DeviceIdGenerator.EnumProductId.eHARD_DISK_SERIAL_NUMBER, cElement.Attribute ("Serial").Value);
                        }
                        break;

                    case "Network":
                        {
                            // there can be more than one adapter, so get the collection of adapter attributes
                            List<HardwareIdentifier> cAdapterIdentifiers = new List<HardwareIdentifier> ();
                            foreach (var cElementAttr in cElement.Elements ())
                            {
                                if (cElementAttr.Name == "Adapter")
                                {
                                    HardwareIdentifier cAdapter;
                                    cAdapter.sVendorId = cElementAttr.Attribute ("VendorId").Value;
                                    cAdapter.sProductId = cElementAttr.Attribute ("ProductId").Value;
                                    cAdapter.sMacAddr = cElementAttr.Attribute ("MacAddress").Value;
                                    cAdapterIdentifiers.Add (cAdapter);
                                }
                            }

                            // sort by Vendor-Id, Product-Id, then Mac address
                            // add sorted list to the license module
                            foreach (var cAdapter in from cAdapter in cAdapterIdentifiers
                                                     orderby cAdapter.sVendorId,
                                                             cAdapter.sProductId,
                                                             cAdapter.sMacAddr
                                                     select cAdapter)
                            {
                                // Sorting first makes the id independent of adapter order in the
                                // XML. The split over three keys means the hash input holds all
                                // vendor ids, then all product ids, then all MACs; e.g. adapters A
                                // and B give vendorA vendorB productA productB macA macB.
                                cDeviceIdGenerator.AddValue (DeviceIdGenerator.EnumProductId.eNETWORK_VENDOR_ID, cAdapter.sVendorId);
                                cDeviceIdGenerator.AddValue (DeviceIdGenerator.EnumProductId.eNETWORK_PRODUCT_ID, cAdapter.sProductId);
                                cDeviceIdGenerator.AddValue (DeviceIdGenerator.EnumProductId.eNETWORK_MAC_ADDRESS, cAdapter.sMacAddr);
                            }
                        }
                        break;
                }
            }

            // Generate your sample UDID.
            return cDeviceIdGenerator.GenerateUdid ();
        }

    }

}
