/*
 * Holds the values that configured devices fall back to, starting from built-in values that the
 * Defaults XML node may override one attribute at a time. Its Default flags are always false
 * because it owns every value. XML carries the per-device settings. The default mode is pulled
 * from the monitor service, and the axis rotation is read from and written to the machine-wide
 * registry through the settings calls.
 */
using System;
using System.Xml;
using Dev.Base;
using DevicePanelUI.External;
using telneno.DevicePanelUI;

namespace DevicePanelUI.Schema
{
	/// <summary>
	/// The Defaults entry: the values every configured device falls back to, the platform's default
	/// mode (kept by the monitor service) and the axis rotation (kept in the motion service's
	/// registry key). Each Update method returns whether the value changed.
	/// </summary>
	internal class DefaultDeviceConfig : IDeviceConfig
	{
		/// <summary>
		/// The key and value that LoadFromSettings reads and SaveToSettings writes for the axis
		/// rotation.
		/// </summary>
		private const string MOTIONSERVICE_REGPATH = @"SOFTWARE\TELNENO\MotionService";
		private const string AXISROTATION_REGVALUE = "AxisRotation";

		/// <summary>
		/// Built-in values, kept when LoadFromXml gets no node or a node without the attribute:
		/// levels of 1, spectrum 0 and an empty optimization.
		/// </summary>
		private float m_dMainLevel = 1f;
		private float m_dSpectrum = 0f;
		private float m_dRollLevel = 1f;
		private float m_dPitchLevel = 1f;
		private float m_dHeaveLevel = 1f;
		private float m_dTorsionLevel = 1f;
		private int m_nBufferLatencyMs = 0;
		private string m_sPlatformOptimization = "";
		private int m_nActuatorStroke = 0;
		private int m_nDefaultMode = 0;
		private int m_nAxisRotation = 0;

		/// <summary>
		/// The name written to the Defaults node unless that node carries its own Name.
		/// </summary>
		public String Name { get; set; } = "KineAudio";
		public bool Available { get; set; } = true;
		public Nullable<EMotionDeviceType> DeviceType { get; set; }

		public Int32 BufferLatencyMs { get { return this.m_nBufferLatencyMs; } }
		public Single MainLevel { get { return this.m_dMainLevel; } }
		public Single Spectrum { get { return this.m_dSpectrum; } }
		public Single RollLevel { get { return this.m_dRollLevel; } }
		public Single PitchLevel { get { return this.m_dPitchLevel; } }
		public Single HeaveLevel { get { return this.m_dHeaveLevel; } }
		public Single TorsionLevel { get { return this.m_dTorsionLevel; } }
		public String PlatformOptimization { get { return this.m_sPlatformOptimization; } }
		public Int32 ActuatorStroke { get { return this.m_nActuatorStroke; } }
		public Int32 DefaultMode { get { return this.m_nDefaultMode; } }
		public Int32 AxisRotation { get { return this.m_nAxisRotation; } }

		// The defaults are their own values.
		public bool DefaultBufferLatencyMs { get { return false; } }
		public bool DefaultMainLevel { get { return false; } }
		public bool DefaultSpectrum { get { return false; } }
		public bool DefaultRollLevel { get { return false; } }
		public bool DefaultPitchLevel { get { return false; } }
		public bool DefaultHeaveLevel { get { return false; } }
		public bool DefaultTorsionLevel { get { return false; } }
		public bool DefaultPlatformOptimization { get { return false; } }
		public bool DefaultActuatorStroke { get { return false; } }

		/// <summary>
		/// Each returns true only when the value differs from the stored one. SaveToXml writes
		/// neither the default mode nor the rotation.
		/// </summary>
		public bool UpdateMainLevel(float dMainLevel) { return Update(ref this.m_dMainLevel, dMainLevel); }
		public bool UpdateSpectrum(float dSpectrum) { return Update(ref this.m_dSpectrum, dSpectrum); }
		public bool UpdateBufferLatencyMs(int nBufferLatencyMs) { return Update(ref this.m_nBufferLatencyMs, nBufferLatencyMs); }
		public bool UpdatePlatformOptimization(string sPlatformOptimization) { return Update(ref this.m_sPlatformOptimization, sPlatformOptimization); }
		public bool UpdatenActuatorStroke(int nActuatorStroke) { return Update(ref this.m_nActuatorStroke, nActuatorStroke); }
		public bool UpdateDefaultMode(int nDefaultMode) { return Update(ref this.m_nDefaultMode, nDefaultMode); }
		public bool UpdateAxisRotation(int nAxisRotation) { return Update(ref this.m_nAxisRotation, nAxisRotation); }

		/// <summary>
		/// Equals compares the boxed values, so Update(ref 1f, 1f) returns false and leaves the
		/// field, while Update(ref 1f, 0.5f) stores 0.5 and returns true. Strings are compared by
		/// content.
		/// </summary>
		private static bool Update<T>(ref T current, T value)
		{
			if(Equals(current, value))
			{
				return false;
			}
			current = value;
			return true;
		}

		/// <summary>
		/// A missing Default node, or a missing attribute, keeps the built-in value.
		/// </summary>
		public bool LoadFromXml(XmlNode oNode)
		{
			// Without a node every built-in value stays and the method reports false.
			if(oNode == null)
			{
				return false;
			}

			// A property cannot be passed by ref, so Name goes through a local that starts as the
			// current name; a missing attribute leaves it unchanged.
			string sName = this.Name;
			DeviceConfigXml.Read(oNode, DeviceConfigXml.NAME, ref sName);
			this.Name = sName;
			// Read leaves a field as it is when the attribute is missing or does not parse, so a
			// partial node overrides only what it names. Its result is ignored because this class
			// has no flag to set.
			DeviceConfigXml.Read(oNode, DeviceConfigXml.MAIN_LEVEL, ref this.m_dMainLevel);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.SPECTRUM, ref this.m_dSpectrum);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.ROLL_LEVEL, ref this.m_dRollLevel);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.PITCH_LEVEL, ref this.m_dPitchLevel);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.HEAVE_LEVEL, ref this.m_dHeaveLevel);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.TORSION_LEVEL, ref this.m_dTorsionLevel);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.BUFFER_LATENCY, ref this.m_nBufferLatencyMs);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.PLATFORM_OPTIMIZATION, ref this.m_sPlatformOptimization);
			DeviceConfigXml.Read(oNode, DeviceConfigXml.ACTUATOR_STROKE, ref this.m_nActuatorStroke);
			return true;
		}

		public void SaveToXml(XmlElement oElement)
		{
			// Every value is written, built-in or not, so the saved Defaults node is complete; the
			// default mode and the rotation are kept elsewhere.
			DeviceConfigXml.Write(oElement, DeviceConfigXml.NAME, this.Name);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.MAIN_LEVEL, this.m_dMainLevel);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.SPECTRUM, this.m_dSpectrum);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.ROLL_LEVEL, this.m_dRollLevel);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.PITCH_LEVEL, this.m_dPitchLevel);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.HEAVE_LEVEL, this.m_dHeaveLevel);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.TORSION_LEVEL, this.m_dTorsionLevel);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.BUFFER_LATENCY, this.m_nBufferLatencyMs);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.PLATFORM_OPTIMIZATION, this.m_sPlatformOptimization);
			DeviceConfigXml.Write(oElement, DeviceConfigXml.ACTUATOR_STROKE, this.m_nActuatorStroke);
		}

		public void LoadFromMonitorService(MonitorServiceManager oMonitorService)
		{
			// Overwrites the default mode with the monitor service's value on each call, without
			// the change check the Update methods make.
			this.m_nDefaultMode = oMonitorService.GetDefaultMode();
		}

		public void LoadFromSettings()
		{
			this.m_nAxisRotation = MConvert.ToInt(MRegistry.GetLocalMachineRegistryValue(MOTIONSERVICE_REGPATH, AXISROTATION_REGVALUE));
		}

		/// <summary>
		/// Writes the rotation only when it differs from the stored one: the machine-wide key needs
		/// administrator rights, which the panel asks for only after a rotation change.
		/// </summary>
		public void SaveToSettings()
		{
			if(MConvert.ToInt(MRegistry.GetLocalMachineRegistryValue(MOTIONSERVICE_REGPATH, AXISROTATION_REGVALUE)) != this.m_nAxisRotation)
			{
				telneno.MRegistry.SetLocalMachineRegistryValue(MOTIONSERVICE_REGPATH, AXISROTATION_REGVALUE, this.m_nAxisRotation);
			}
		}
	}
}
