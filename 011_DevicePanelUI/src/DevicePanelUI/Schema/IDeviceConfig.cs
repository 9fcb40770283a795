using System;
using System.Xml;
using DevicePanelUI.External;
using telneno.DevicePanelUI;

namespace DevicePanelUI.Schema
{
	/// <summary>
	/// A device configuration that MotionConfig loads, edits and saves. The XML attributes are
	/// those that GlobalSettingsMigration reads from the same file.
	/// </summary>
	internal interface IDeviceConfig : IReadOnlyDeviceConfig
	{
		new String Name { get; set; }
		new bool Available { get; set; }
		new Nullable<EMotionDeviceType> DeviceType { get; set; }

		/// <summary>
		/// Returns false when the node holds no configuration, and the entry is then dropped.
		/// </summary>
		bool LoadFromXml(XmlNode oNode);
		void SaveToXml(XmlElement oElement);
		void LoadFromMonitorService(MonitorServiceManager oMonitorService);
		void LoadFromSettings();
		void SaveToSettings();
	}

	internal static class DeviceConfigXml
	{
		public const string NAME = "Name";
		public const string MAIN_LEVEL = "MainLevel";
		public const string SPECTRUM = "Spectrum";
		public const string ROLL_LEVEL = "RollLevel";
		public const string PITCH_LEVEL = "PitchLevel";
		public const string HEAVE_LEVEL = "HeaveLevel";
		public const string TORSION_LEVEL = "TorsionLevel";
		public const string BUFFER_LATENCY = "BufferLatencyMs";
		public const string PLATFORM_OPTIMIZATION = "ActuatorUsages";
		public const string ACTUATOR_STROKE = "ActuatorStroke";

		/// <summary>
		/// Reads an attribute written by Write; false, and the value untouched, when it is missing
		/// or does not parse.
		/// </summary>
		public static bool Read<T>(XmlNode oNode, string sAttribute, ref T value)
		{
			XmlAttribute oAttribute = oNode.Attributes?[sAttribute];
			try
			{
				if(oAttribute != null)
				{
					value = (T)Convert.ChangeType(oAttribute.Value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
					return true;
				}
			}
			catch(Exception) { }
			return false;
		}

		public static void Write(XmlElement oElement, string sAttribute, object value)
		{
			oElement.SetAttribute(sAttribute, Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture));
		}
	}
}
