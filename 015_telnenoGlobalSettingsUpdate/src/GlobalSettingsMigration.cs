using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Xml;

namespace telneno.GlobalSettingsUpdate
{
    /// <summary>
    /// Reads one XML file into m_cConfigurations and serializes it, so each instance is meant for
    /// one path.
    /// </summary>
    class GlobalSettingsMigration
    {
        #region Migration ATTRIBUTES

        //The xml path which contains the old configuration
        private string m_sXmlUserFilePath;

        //The different nodes and attributes of the xml configuration
        private const string ROOT_NODE = "MotionConfig";
        private const string DEFAULT_NODE = "Default";
        private const string CONFIGURED_DEVICES_NODE = "ConfiguredDevices";
        private const string NAME_ATTRIBUTE = "Name";
        private const string MAIN_LEVEL_ATTRIBUTE = "MainLevel";
        private const string BUFFER_LATENCY_ATTRIBUTE = "BufferLatencyMs";
        private const string PLATFORM_OPTIMIZATION_ATTRIBUTE = "ActuatorUsages";
        private const string ACTUATOR_STROKE_ATTRIBUTE = "ActuatorStroke";

        //Error possibilities
        private const int ERROR_INVALID_PATH = -10;
        private const int ERROR_INVALID_XML = -11;

        /// <summary>
        /// The structure that contains all the different configurations of the previous global settings
        /// </summary>
        private struct GlobalSettingsContainer
        {
            /// <summary>
            /// These JSON names are what the settings library receives; renaming the properties
            /// alone does not change the output.
            /// </summary>
            [JsonPropertyName("Default")]
            public GlobalUserSettings m_oDefault { get; set; }

            [JsonPropertyName("Devices")]
            public List<GlobalUserSettings> m_oDevices { get; set; }
        }

        /// <summary>
        /// The structure that contains a single user's device/default settings from an xml file
        /// </summary>
        private struct GlobalUserSettings
        {
            //Used to know in which xml node the device configuration was saved
            [JsonPropertyName("Name")]
            public string m_sDeviceName { get; set; }

            /// <summary>
            /// Null values are left out of the JSON, so a missing or unparsable attribute produces
            /// no key rather than a zero.
            /// </summary>
            [JsonPropertyName("MainLevel")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public float? m_dMainLevel { get; set; }

            [JsonPropertyName("BufferLatency")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public int? m_nBufferLatency { get; set; }

            [JsonPropertyName("ActuatorStroke")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public int? m_nActuatorStroke { get; set; }

            [JsonPropertyName("ActuatorUsage")]
            [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
            public string m_sActuatorUsage { get; set; }

            /// <summary>
            /// Never null, so Priority is always written, even when the struct is default.
            /// </summary>
            [JsonPropertyName("Priority")]
            public int m_nPriority { get; set; }
        }

        //Contains the previous global settings
        GlobalSettingsContainer m_cConfigurations;
        #endregion

        public GlobalSettingsMigration(string sXmlConfigPath)
        {
            m_sXmlUserFilePath = sXmlConfigPath;
        }

        /// <summary>
        /// A public function that use and convert all the readed xml configuration to an arrayy of string in Json format
        /// </summary>
        /// <param name="sJonConfigs">The Json that will be passed to the GlobalSettings</param>
        /// <returns>If the treatment was done correctly</returns>
        public int GetJsonSettings(out string sJonConfigs)
        {
            //Read the old configuration
            int nReturn = ReadXmlConfiguration();

            //Convert the xml values to Json string
            sJonConfigs = JsonSerializer.Serialize(m_cConfigurations);

            // The JSON is built even on failure; callers must check the code before using it. On a
            // failed read it holds a null Default and a null Devices list.
            return nReturn;
        }

        /// <summary>
        /// To read all the xml file with the path passed in argument
        /// </summary>
        /// <returns>If the read was done correctly</returns>
        private int ReadXmlConfiguration()
        {
            // A missing file is reported with its own code so it can be told apart from unreadable
            // XML.
            if (!File.Exists(m_sXmlUserFilePath))
            {
                return ERROR_INVALID_PATH;
            }

            XmlDocument xmlDocument = new XmlDocument();
            try
            {
                xmlDocument.Load(m_sXmlUserFilePath);
            }
            catch (Exception)
            {
                Console.WriteLine("No user configuration file exists");
                // Any load failure, including malformed XML or access errors, maps to this single
                // code.
                return ERROR_INVALID_XML;
            }

            // Only matches when the document element is named MotionConfig; any other root yields
            // OK with empty settings.
            XmlNode xmlRootNode = xmlDocument.SelectSingleNode(ROOT_NODE);
            if (xmlRootNode != null)
            {
                //Read the default node
                XmlNode xmlDefaultNode = xmlRootNode.SelectSingleNode(DEFAULT_NODE);

                if (xmlDefaultNode != null)
                {
                    // Read the default node attributes. Default is hard coded in case it is not found in the file
                    var tDefault = new GlobalUserSettings();
                    // The name is fixed to the node name rather than read from the file, and
                    // priority 0 places Default before every device.
                    tDefault.m_sDeviceName = DEFAULT_NODE;
                    tDefault.m_nPriority = 0;
                    tDefault.m_dMainLevel = ReadAttribute<float>(xmlDefaultNode, MAIN_LEVEL_ATTRIBUTE);
                    tDefault.m_nBufferLatency = ReadAttribute<int>(xmlDefaultNode, BUFFER_LATENCY_ATTRIBUTE);
                    tDefault.m_nActuatorStroke = ReadAttribute<int>(xmlDefaultNode, ACTUATOR_STROKE_ATTRIBUTE);
                    tDefault.m_sActuatorUsage = ReadAttribute(xmlDefaultNode, PLATFORM_OPTIMIZATION_ATTRIBUTE);

                    m_cConfigurations.m_oDefault = tDefault;
                }

                //Read the configured devices node
                XmlNode xmlConfiguredDevicesNode = xmlRootNode.SelectSingleNode(CONFIGURED_DEVICES_NODE);

                if (xmlConfiguredDevicesNode != null)
                {
                    // Created only when the node exists, so a file without ConfiguredDevices
                    // serializes Devices as null rather than an empty list.
                    m_cConfigurations.m_oDevices = new List<GlobalUserSettings>();

                    // ChildNodes also includes comments and text nodes; those have no attributes
                    // and are not elements.
                    for (int nDeviceIndex = 0; nDeviceIndex < xmlConfiguredDevicesNode.ChildNodes.Count; nDeviceIndex++)
                    {
                        XmlNode xmlDeviceItem = xmlConfiguredDevicesNode.ChildNodes[nDeviceIndex];

                        //Read the device configuration
                        //A device without a name cannot be used, so no need to read anything (a comment has no attributes at all)
                        if (xmlDeviceItem.Attributes?[NAME_ATTRIBUTE] != null)
                        {
                            var tDevice = new GlobalUserSettings();

                            tDevice.m_sDeviceName = xmlDeviceItem.Attributes[NAME_ATTRIBUTE].Value;
                            // Priority follows the child position, not the count of devices kept,
                            // so a skipped nameless child leaves a gap: children 0 and 2 give
                            // priorities 1 and 3.
                            tDevice.m_nPriority = nDeviceIndex + 1;
                            tDevice.m_dMainLevel = ReadAttribute<float>(xmlDeviceItem, MAIN_LEVEL_ATTRIBUTE);
                            tDevice.m_nBufferLatency = ReadAttribute<int>(xmlDeviceItem, BUFFER_LATENCY_ATTRIBUTE);
                            tDevice.m_nActuatorStroke = ReadAttribute<int>(xmlDeviceItem, ACTUATOR_STROKE_ATTRIBUTE);
                            tDevice.m_sActuatorUsage = ReadAttribute(xmlDeviceItem, PLATFORM_OPTIMIZATION_ATTRIBUTE);
                            m_cConfigurations.m_oDevices.Add(tDevice);
                        }
                        else
                        {
                            Console.WriteLine("The device name doesn't exist, impossible to migrate it");
                        }
                    }
                }
            }

            // Missing root, Default or device nodes still count as success.
            return (int)EReturnCode.OK;
        }

        /// <summary>
        /// The function that allows the read of an attribute from an XML node
        /// </summary>
        /// <typeparam name="T">The type of the attribute we want to read</typeparam>
        /// <param name="xmlNode">The xml node that is readed</param>
        /// <param name="sAttributeName">The requested attribute that is inside the node</param>
        /// <returns>The attribute that was written inside the scene</returns>
        private T? ReadAttribute<T>(XmlNode xmlNode, string sAttributeName) where T : struct
        {
            try
            {
                XmlAttribute xmlAttribute = xmlNode.Attributes[sAttributeName];
                if (xmlAttribute != null)
                {
                    // Read with the invariant culture, as the configuration writes its numbers ("0.5")
                    // whatever the machine locale; a value out of range for int throws and is caught.
                    return (T)Convert.ChangeType(xmlAttribute.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            catch (Exception)
            {
                // Parse and overflow failures are swallowed and become null, so bad values drop
                // silently from the JSON.
                return null;
            }

            return null;
        }

        /// <summary>
        /// The function that allows the read of an attribute from an XML node in its string form
        /// (Because it make no sense to put it in the <T> struct condition)
        /// </summary>
        /// <param name="xmlNode">The xml node that is readed</param>
        /// <param name="sAttributeName">The requested attribute that is inside the node</param>
        /// <returns>The attribute that was written inside the scene</returns>
        private string ReadAttribute(XmlNode xmlNode, string sAttributeName)
        {
            try
            {
                XmlAttribute xmlAttribute = xmlNode.Attributes[sAttributeName];
                if (xmlAttribute != null)
                {
                    // The attribute value is already a string, so this returns it unchanged; an
                    // empty attribute yields an empty string and is still written.
                    return (string)Convert.ChangeType(xmlAttribute.Value, typeof(string));
                }
            }
            catch (Exception)
            {
                return null;
            }

            return null;
        }
    }
}
