/*
 * Holds one device's settings as an own value plus a Default flag per setting, and reads through
 * to the defaults object while a flag is set. LoadFromXml sets a flag for each attribute that is
 * missing or does not parse. The Update methods change a value and its flag together. SaveToXml
 * writes only values whose flag is off, so saving and then loading gives back the same flags. The
 * default mode and the axis rotation are always read from the defaults object.
 */
using System;
using System.Xml;
using DevicePanelUI.External;
using telneno.DevicePanelUI;

namespace DevicePanelUI.Schema
{
	/// <summary>
	/// A configured device: each setting is its own value, or the defaults' while its Default flag
	/// is set. Only its own values are saved, so a missing attribute means "use the default".
	/// </summary>
	internal class ConfiguredDeviceConfig : IDeviceConfig
	{
		/// <summary>
		/// The object passed to the constructor. Each getter whose flag is set, and DefaultMode and
		/// AxisRotation, read it on every call, so a change to it shows up here without reloading.
		/// </summary>
		private readonly IDeviceConfig m_oDefaults;

		/// <summary>
		/// Own values, which count only while the matching Default flag is off. An Update back to
		/// default resets the field to 0 or null.
		/// </summary>
		private float m_dMainLevel, m_dSpectrum, m_dRollLevel, m_dPitchLevel, m_dHeaveLevel, m_dTorsionLevel;
		private int m_nBufferLatencyMs, m_nActuatorStroke;
		private string m_sPlatformOptimization;

		public ConfiguredDeviceConfig(IDeviceConfig oDefaults)
		{
			this.m_oDefaults = oDefaults;
		}

		public String Name { get; set; }
		public bool Available { get; set; }
		public Nullable<EMotionDeviceType> DeviceType { get; set; }

		/// <summary>
		/// Every flag starts set, so a new device mirrors the defaults until LoadFromXml or an
		/// Update clears a flag.
		/// </summary>
		public bool DefaultBufferLatencyMs { get; private set; } = true;
		public bool DefaultMainLevel { get; private set; } = true;
		public bool DefaultSpectrum { get; private set; } = true;
		public bool DefaultRollLevel { get; private set; } = true;
		public bool DefaultPitchLevel { get; private set; } = true;
		public bool DefaultHeaveLevel { get; private set; } = true;
		public bool DefaultTorsionLevel { get; private set; } = true;
		public bool DefaultPlatformOptimization { get; private set; } = true;
		public bool DefaultActuatorStroke { get; private set; } = true;

		/// <summary>
		/// For example, while DefaultMainLevel is set MainLevel returns the defaults' value. After
		/// UpdateMainLevel with (0.6, false) it returns 0.6.
		/// </summary>
		public Int32 BufferLatencyMs { get { return this.DefaultBufferLatencyMs ? this.m_oDefaults.BufferLatencyMs : this.m_nBufferLatencyMs; } }
		public Single MainLevel { get { return this.DefaultMainLevel ? this.m_oDefaults.MainLevel : this.m_dMainLevel; } }
		public Single Spectrum { get { return this.DefaultSpectrum ? this.m_oDefaults.Spectrum : this.m_dSpectrum; } }
		public Single RollLevel { get { return this.DefaultRollLevel ? this.m_oDefaults.RollLevel : this.m_dRollLevel; } }
		public Single PitchLevel { get { return this.DefaultPitchLevel ? this.m_oDefaults.PitchLevel : this.m_dPitchLevel; } }
		public Single HeaveLevel { get { return this.DefaultHeaveLevel ? this.m_oDefaults.HeaveLevel : this.m_dHeaveLevel; } }
		public Single TorsionLevel { get { return this.DefaultTorsionLevel ? this.m_oDefaults.TorsionLevel : this.m_dTorsionLevel; } }
		public String PlatformOptimization { get { return this.DefaultPlatformOptimization ? this.m_oDefaults.PlatformOptimization : this.m_sPlatformOptimization; } }
		public Int32 ActuatorStroke { get { return this.DefaultActuatorStroke ? this.m_oDefaults.ActuatorStroke : this.m_nActuatorStroke; } }
		// The default mode and the axis rotation belong to the platform, not to a device.
		public Int32 DefaultMode { get { return this.m_oDefaults.DefaultMode; } }
		public Int32 AxisRotation { get { return this.m_oDefaults.AxisRotation; } }

		/// <summary>
		/// Each passes its field, the current flag and a setter for that flag, and returns Update's
		/// change result.
		/// </summary>
		public bool UpdateMainLevel(DeviceSetting<float> oSetting) { return Update(ref this.m_dMainLevel, this.DefaultMainLevel, oSetting, b => this.DefaultMainLevel = b); }
		public bool UpdateSpectrum(DeviceSetting<float> oSetting) { return Update(ref this.m_dSpectrum, this.DefaultSpectrum, oSetting, b => this.DefaultSpectrum = b); }
		public bool UpdateBufferLatencyMS(DeviceSetting<int> oSetting) { return Update(ref this.m_nBufferLatencyMs, this.DefaultBufferLatencyMs, oSetting, b => this.DefaultBufferLatencyMs = b); }
		public bool UpdatePlatformOptimization(DeviceSetting<string> oSetting) { return Update(ref this.m_sPlatformOptimization, this.DefaultPlatformOptimization, oSetting, b => this.DefaultPlatformOptimization = b); }
		public bool UpdateActuatorStroke(DeviceSetting<int> oSetting) { return Update(ref this.m_nActuatorStroke, this.DefaultActuatorStroke, oSetting, b => this.DefaultActuatorStroke = b); }

		/// <summary>
		/// A setting back on the default keeps no value of its own; changing the flag, or the own
		/// value while the flag is off, counts as a change.
		/// </summary>
		private static bool Update<T>(ref T current, bool bUseDefault, DeviceSetting<T> oSetting, Action<bool> fSetUseDefault)
		{
			// Traced: with the flag on, (0.7, false) is a change because the flag flips. With the
			// flag off at 0.5, (0.5, false) is no change. With the flag off, (0.9, true) is a
			// change and clears the field. The old flag arrives as bUseDefault before
			// fSetUseDefault runs, so the comparison sees the previous state.
			bool bChanged = bUseDefault != oSetting.UseDefault || (!oSetting.UseDefault && !Equals(current, oSetting.Value));
			fSetUseDefault(oSetting.UseDefault);
			// Clearing the field means no earlier own value survives a trip through default;
			// switching back takes the value carried by the new setting.
			current = oSetting.UseDefault ? default(T) : oSetting.Value;
			return bChanged;
		}

		/// <summary>
		/// A node without a Name is not a device.
		/// </summary>
		public bool LoadFromXml(XmlNode oNode)
		{
			// If Name is missing or unreadable, the method returns before touching any field and
			// leaves the object as it was.
			string sName = null;
			if(!DeviceConfigXml.Read(oNode, DeviceConfigXml.NAME, ref sName))
			{
				return false;
			}

			this.Name = sName;
			// Read returns false and leaves the field unchanged when the attribute is missing or
			// does not parse, so its negation becomes the flag. MainLevel="0.8" gives an own value
			// of 0.8, while a missing attribute sets the flag and keeps whatever the field held.
			this.DefaultMainLevel = !DeviceConfigXml.Read(oNode, DeviceConfigXml.MAIN_LEVEL, ref this.m_dMainLevel);
			this.DefaultSpectrum = !DeviceConfigXml.Read(oNode, DeviceConfigXml.SPECTRUM, ref this.m_dSpectrum);
			this.DefaultRollLevel = !DeviceConfigXml.Read(oNode, DeviceConfigXml.ROLL_LEVEL, ref this.m_dRollLevel);
			this.DefaultPitchLevel = !DeviceConfigXml.Read(oNode, DeviceConfigXml.PITCH_LEVEL, ref this.m_dPitchLevel);
			this.DefaultHeaveLevel = !DeviceConfigXml.Read(oNode, DeviceConfigXml.HEAVE_LEVEL, ref this.m_dHeaveLevel);
			this.DefaultTorsionLevel = !DeviceConfigXml.Read(oNode, DeviceConfigXml.TORSION_LEVEL, ref this.m_dTorsionLevel);
			this.DefaultBufferLatencyMs = !DeviceConfigXml.Read(oNode, DeviceConfigXml.BUFFER_LATENCY, ref this.m_nBufferLatencyMs);
			this.DefaultPlatformOptimization = !DeviceConfigXml.Read(oNode, DeviceConfigXml.PLATFORM_OPTIMIZATION, ref this.m_sPlatformOptimization);
			this.DefaultActuatorStroke = !DeviceConfigXml.Read(oNode, DeviceConfigXml.ACTUATOR_STROKE, ref this.m_nActuatorStroke);
			return true;
		}

		public void SaveToXml(XmlElement oElement)
		{
			// Name is written every time, and every other attribute only when it holds an own
			// value. Values are formatted with the invariant culture, so 0.8 is stored as 0.8 in
			// any locale.
			DeviceConfigXml.Write(oElement, DeviceConfigXml.NAME, this.Name);
			if(!this.DefaultMainLevel) DeviceConfigXml.Write(oElement, DeviceConfigXml.MAIN_LEVEL, this.m_dMainLevel);
			if(!this.DefaultSpectrum) DeviceConfigXml.Write(oElement, DeviceConfigXml.SPECTRUM, this.m_dSpectrum);
			if(!this.DefaultRollLevel) DeviceConfigXml.Write(oElement, DeviceConfigXml.ROLL_LEVEL, this.m_dRollLevel);
			if(!this.DefaultPitchLevel) DeviceConfigXml.Write(oElement, DeviceConfigXml.PITCH_LEVEL, this.m_dPitchLevel);
			if(!this.DefaultHeaveLevel) DeviceConfigXml.Write(oElement, DeviceConfigXml.HEAVE_LEVEL, this.m_dHeaveLevel);
			if(!this.DefaultTorsionLevel) DeviceConfigXml.Write(oElement, DeviceConfigXml.TORSION_LEVEL, this.m_dTorsionLevel);
			if(!this.DefaultBufferLatencyMs) DeviceConfigXml.Write(oElement, DeviceConfigXml.BUFFER_LATENCY, this.m_nBufferLatencyMs);
			if(!this.DefaultPlatformOptimization) DeviceConfigXml.Write(oElement, DeviceConfigXml.PLATFORM_OPTIMIZATION, this.m_sPlatformOptimization);
			if(!this.DefaultActuatorStroke) DeviceConfigXml.Write(oElement, DeviceConfigXml.ACTUATOR_STROKE, this.m_nActuatorStroke);
		}

		// A device has no monitor service or registry settings of its own: it reads the defaults'.
		public void LoadFromMonitorService(MonitorServiceManager oMonitorService) { }
		public void LoadFromSettings() { }
		public void SaveToSettings() { }
	}
}
