/*
 * Holds the motion settings as a priority list. Index 0 is the default configuration, and entries
 * from index 1 on are per-device configurations ordered from highest to lowest priority.
 * LoadFromXml rebuilds the list from the user file or a fallback, and UpdateAvailableDevices marks
 * connected devices and moves unavailable ones to the end. The Update and ChangePriority methods
 * edit entries, and SaveToXml writes the user file and pushes the default mode to the monitor
 * service. A dirty flag records unsaved changes, FileChanged fires only when it flips, and
 * SaveToXml does nothing while it is clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using telneno.DevicePanelUI;
using DevicePanelUI.External;
using Dev.Base;

namespace DevicePanelUI.Schema
{
	internal class MotionConfig
	{
		public delegate void FileChangedEvent();

		public const int DEFAULT_CONFIG_INDEX = 0;

		private const string FILE_NAME = "telveroMotionConfig.xml";
		/// <summary>
		/// Starts with a backslash because it is appended to the local application data folder by
		/// string concatenation before Path.Combine adds the file name.
		/// </summary>
		private const string FILE_PATH = "\\TELNENO\\Settings\\";

		private const string ROOT_NODE = "MotionConfig";
		private const string DEFAULT_NODE = "Default";
		private const string CONFIGURED_DEVICES_NODE = "ConfiguredDevices";
		private const string DEVICE_NODE = "Device";

		/// <summary>
		/// After LoadFromXml, index 0 holds the default configuration, which each device entry
		/// receives as its parent when it is created.
		/// </summary>
		private readonly List<IDeviceConfig> m_cPriorityDeviceConfigs = new List<IDeviceConfig>();
		private bool m_bFileChangedSinceLoad;
		private readonly MonitorServiceManager m_oMonitorService;
		private event FileChangedEvent m_fFileChanged;

		public MotionConfig()
		{
			this.m_fFileChanged = null;
			this.m_bFileChangedSinceLoad = false;
			this.m_oMonitorService = new MonitorServiceManager();
		}

		private static string GetUserFilePath()
		{
			return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + FILE_PATH, FILE_NAME);
		}

		private static string GetSystemDefaultFilePath()
		{
			return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), FILE_NAME);
		}

		public bool FileChangedSinceLoad
		{
			get
			{
				return this.m_bFileChangedSinceLoad;
			}
		}

		private bool InternalFileChangedSinceLoad
		{
			set
			{
				// Routed through UpdateFileChangedSinceLoad so the change event fires on
				// transitions only.
				this.UpdateFileChangedSinceLoad(value);
			}
		}

		public FileChangedEvent FileChanged
		{
			get
			{
				return this.m_fFileChanged;
			}
			set
			{
				this.m_fFileChanged = value;
			}
		}

		private void UpdateFileChangedSinceLoad(bool bFileChangedSinceLoad)
		{
			// Writing the same value again is ignored, so FileChanged is raised once per flip, not
			// once per edit.
			if(this.m_bFileChangedSinceLoad != bFileChangedSinceLoad)
			{
				this.m_bFileChangedSinceLoad = bFileChangedSinceLoad;
				if(this.m_fFileChanged != null)
				{
					this.m_fFileChanged();
				}
			}
		}

		public bool IsFileCreated()
		{
			return File.Exists(GetUserFilePath());
		}

		public bool LoadFromXml()
		{
			// Clears the dirty flag first; if it was set, FileChanged fires here.
			this.InternalFileChangedSinceLoad = false;
			this.m_cPriorityDeviceConfigs.Clear();

			// Stays true only when the per-user file loads. Any fallback clears it and marks the
			// data dirty, so the next SaveToXml creates the user file.
			bool bIsDefaultFile = true;
			XmlDocument cMotionConfigDoc = new XmlDocument();
			try
			{
				cMotionConfigDoc.Load(GetUserFilePath());
			}
			catch(Exception)
			{
				try
				{
					cMotionConfigDoc.Load(GetSystemDefaultFilePath());
					bIsDefaultFile = false;
					this.InternalFileChangedSinceLoad = true;
				}
				catch(Exception)
				{
					// The last fallback is the embedded resource; a failure here is not caught and
					// leaves the method by exception.
					using(Stream oDefaultConfigStream = MResource.GetStream("DevicePanelUI.Schema.DefaultMotionConfig.xml"))
					{
						cMotionConfigDoc.Load(oDefaultConfigStream);
						bIsDefaultFile = false;
						this.InternalFileChangedSinceLoad = true;
					}
				}
			}

			// Added before parsing so each device entry below can take it as its parent, even when
			// the document has no root node.
			this.m_cPriorityDeviceConfigs.Add(new DefaultDeviceConfig());

			XmlNode cRootNode = cMotionConfigDoc.SelectSingleNode(ROOT_NODE);
			if(cRootNode != null)
			{
				this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].LoadFromXml(cRootNode.SelectSingleNode(DEFAULT_NODE));
				XmlNode cConfiguredDevicesNode = cRootNode.SelectSingleNode(CONFIGURED_DEVICES_NODE);
				if(cConfiguredDevicesNode != null)
				{
					foreach(XmlNode cChildNode in cConfiguredDevicesNode.ChildNodes)
					{
						IDeviceConfig cConfig = new ConfiguredDeviceConfig(this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX]);
						// Children whose load returns false are dropped.
						if(cConfig.LoadFromXml(cChildNode))
						{
							this.m_cPriorityDeviceConfigs.Add(cConfig);
						}
					}
				}
			}

			// Applied after the XML, so the monitor service and then the settings store are loaded
			// into the default last.
			this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].LoadFromMonitorService(this.m_oMonitorService);
			this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].LoadFromSettings();

			return bIsDefaultFile;
		}

		public void UpdateAvailableDevices(IDictionary<string, EMotionDeviceType> cAvailableDevices)
		{
			bool bChanged = false;
			// Index 0 is skipped. Every device entry is first reset to unavailable with no type,
			// so devices missing from cAvailableDevices stay that way.
			for(int i = 1;i < this.m_cPriorityDeviceConfigs.Count;++i)
			{
				this.m_cPriorityDeviceConfigs[i].Available = false;
				this.m_cPriorityDeviceConfigs[i].DeviceType = null;
			}
			if(cAvailableDevices.Count > 0)
			{
				foreach(KeyValuePair<string, EMotionDeviceType> oPair in cAvailableDevices)
				{
					string sName = oPair.Key;
					// Names are matched exactly, starting at index 1; unknown names become new
					// entries at the end and count as a change.
					int nIndex = this.m_cPriorityDeviceConfigs.FindIndex(1, delegate(IDeviceConfig oConfig)
					{
						return oConfig.Name.Equals(sName);
					});
					if(nIndex != -1)
					{
						this.m_cPriorityDeviceConfigs[nIndex].Available = true;
						this.m_cPriorityDeviceConfigs[nIndex].DeviceType = oPair.Value;
					}
					else
					{
						IDeviceConfig cNewDeviceConfig = new ConfiguredDeviceConfig(this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX]) { Name = sName, Available = true, DeviceType = oPair.Value };
						this.m_cPriorityDeviceConfigs.Add(cNewDeviceConfig);
						bChanged = true;
					}
				}
			}

			// Moves unavailable entries to the end and keeps the relative order within both
			// groups. Each pass either advances nCurrent past an available entry or moves the
			// entry at nCurrent to the end, so Count - 1 passes visit every device once. Example:
			// [D, A-, B+, C-] becomes [D, B+, C-, A-] after pass one; pass two keeps B, and pass
			// three moves C, giving [D, B+, A-, C-].
			int nCurrent = 1;
			int nUnavailableCount;
			bool bMoved = false;
			for(nUnavailableCount = nCurrent;nUnavailableCount < this.m_cPriorityDeviceConfigs.Count;++nUnavailableCount)
			{
				if(!this.m_cPriorityDeviceConfigs[nCurrent].Available)
				{
					IDeviceConfig cUnavailableDevice = this.m_cPriorityDeviceConfigs[nCurrent] as ConfiguredDeviceConfig;
					this.m_cPriorityDeviceConfigs.RemoveAt(nCurrent);
					this.m_cPriorityDeviceConfigs.Add(cUnavailableDevice);
					bMoved = true;
				}
				else
				{
					nCurrent++;
					// Counts as a change only when an available entry sits behind a moved one,
					// meaning the top of the order really changed; shuffling trailing unavailable
					// entries does not count.
					if(bMoved)
					{
						bChanged = true;
					}
				}
			}

			if(bChanged)
			{
				// The default takes the name of the new first device.
				this.UpdateDefaultDeviceName();
				this.InternalFileChangedSinceLoad = true;
			}
		}

		public void SaveToXml()
		{
			// Nothing is written unless something changed since the last load or save.
			if(this.m_bFileChangedSinceLoad)
			{
				XmlDocument cMotionConfigDoc = new XmlDocument();
				XmlNode cRootNode = cMotionConfigDoc.CreateNode(XmlNodeType.Element, ROOT_NODE, "");
				cMotionConfigDoc.AppendChild(cRootNode);

				XmlElement oDefaultNode = cMotionConfigDoc.CreateElement("", DEFAULT_NODE, "");
				this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].SaveToXml(oDefaultNode);
				cRootNode.AppendChild(oDefaultNode);

				XmlElement oConfiguredDevicesNode = cMotionConfigDoc.CreateElement("", CONFIGURED_DEVICES_NODE, "");
				// Device entries are written in list order, so the saved file keeps the priority
				// order.
				for(int i = 1;i < this.m_cPriorityDeviceConfigs.Count;++i)
				{
					XmlElement oDeviceNode = cMotionConfigDoc.CreateElement("", DEVICE_NODE, "");
					this.m_cPriorityDeviceConfigs[i].SaveToXml(oDeviceNode);
					oConfiguredDevicesNode.AppendChild(oDeviceNode);
				}
				cRootNode.AppendChild(oConfiguredDevicesNode);

				DirectoryInfo cUserSettingsFolder = new DirectoryInfo(Path.GetDirectoryName(GetUserFilePath()));
				if(!cUserSettingsFolder.Exists)
				{
					cUserSettingsFolder.Create();
				}
				cMotionConfigDoc.Save(GetUserFilePath());

				// Runs after the file is saved. If the service's mode differs and cannot be set,
				// the default's values are reloaded from the service and an exception is thrown,
				// which leaves the dirty flag set.
				if(this.m_oMonitorService.GetDefaultMode(false) != this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].DefaultMode && !this.m_oMonitorService.SetDefaultMode(this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].DefaultMode))
				{
					this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].LoadFromMonitorService(this.m_oMonitorService);
					throw new Exception("Failed to set default mode. Check that TELNENO Monitor Service is running.");
				}

				this.InternalFileChangedSinceLoad = false;
			}
		}

		public void SaveToSettings()
		{
			this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].SaveToSettings();
		}

		public List<IReadOnlyDeviceConfig> PriorityDeviceConfigs
		{
			get
			{
				// Returns a fresh list on each call; reordering it does not affect the internal
				// order, but the entries are the same objects.
				List<IReadOnlyDeviceConfig> cPriority = this.m_cPriorityDeviceConfigs.ConvertAll<IReadOnlyDeviceConfig>(delegate(IDeviceConfig oConfig)
				{
					return oConfig;
				});
				return cPriority;
			}
		}

		public void UpdateDefault(float dMainLevel, float dSpectrum, int nBufferLatency, string sPlatformOptimization, int nActuatorStroke, int nDefaultMode, int nAxisRotation)
		{
			DefaultDeviceConfig cDefaultConfig = this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX] as DefaultDeviceConfig;
			// The non-short-circuit | makes every Update call run; the flag becomes true if any
			// value changed and is never cleared here.
			this.InternalFileChangedSinceLoad = cDefaultConfig.UpdateMainLevel(dMainLevel) | cDefaultConfig.UpdateSpectrum(dSpectrum) | cDefaultConfig.UpdateBufferLatencyMs(nBufferLatency) | cDefaultConfig.UpdatePlatformOptimization(sPlatformOptimization) | cDefaultConfig.UpdatenActuatorStroke(nActuatorStroke) | cDefaultConfig.UpdateDefaultMode(nDefaultMode) | cDefaultConfig.UpdateAxisRotation(nAxisRotation) | this.m_bFileChangedSinceLoad;
		}

		public void UpdateConfiguredDevice(int nDeviceIndex, DeviceSetting<float> dMainLevel, DeviceSetting<float> dSpectrum, DeviceSetting<int> nBufferLatency, DeviceSetting<string> sPlatformOptimization, DeviceSetting<int> nActuatorStroke)
		{
			// Index 0 is rejected because it is the default, which UpdateDefault handles.
			if(nDeviceIndex < 0 || nDeviceIndex == DEFAULT_CONFIG_INDEX || nDeviceIndex >= this.m_cPriorityDeviceConfigs.Count)
			{
				throw new Exception("Invalid device index");
			}

			ConfiguredDeviceConfig cConfiguredConfig = this.m_cPriorityDeviceConfigs[nDeviceIndex] as ConfiguredDeviceConfig;
			this.InternalFileChangedSinceLoad = cConfiguredConfig.UpdateMainLevel(dMainLevel) | cConfiguredConfig.UpdateSpectrum(dSpectrum) | cConfiguredConfig.UpdateBufferLatencyMS(nBufferLatency) | cConfiguredConfig.UpdatePlatformOptimization(sPlatformOptimization) | cConfiguredConfig.UpdateActuatorStroke(nActuatorStroke) | this.m_bFileChangedSinceLoad;
		}

		public bool ChangePriority(int nDeviceIndex, bool bIncrease)
		{
			if(nDeviceIndex < 0 || nDeviceIndex == DEFAULT_CONFIG_INDEX || nDeviceIndex >= this.m_cPriorityDeviceConfigs.Count)
			{
				return false;
			}

			// Increasing priority moves an entry toward index 1. Example: index 2 with bIncrease
			// swaps with 1, while index 1 with bIncrease targets 0 and returns false, as does the
			// last index without it.
			int nSwitchIndex = (bIncrease ? nDeviceIndex - 1 : nDeviceIndex + 1);
			if(nSwitchIndex < 0 || nSwitchIndex == DEFAULT_CONFIG_INDEX || nSwitchIndex >= this.m_cPriorityDeviceConfigs.Count)
			{
				return false;
			}

			ConfiguredDeviceConfig cTemp = this.m_cPriorityDeviceConfigs[nDeviceIndex] as ConfiguredDeviceConfig;
			this.m_cPriorityDeviceConfigs[nDeviceIndex] = this.m_cPriorityDeviceConfigs[nSwitchIndex];
			this.m_cPriorityDeviceConfigs[nSwitchIndex] = cTemp;

			this.UpdateDefaultDeviceName();
			this.InternalFileChangedSinceLoad = true;

			return true;
		}

		private void UpdateDefaultDeviceName()
		{
			// With no device entries, a fixed fallback name is used.
			string sActiveDeviceName = (this.m_cPriorityDeviceConfigs.Count > 1 ? this.m_cPriorityDeviceConfigs[1].Name : "KineAudio");
			if(!sActiveDeviceName.Equals(this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].Name))
			{
				this.m_cPriorityDeviceConfigs[DEFAULT_CONFIG_INDEX].Name = sActiveDeviceName;
				this.InternalFileChangedSinceLoad = true;
			}
		}

		/// <summary>
		/// Overwrites any existing user file with the file beside the assembly, or else with the
		/// embedded default copied in 8 KB chunks.
		/// </summary>
		public static void InstallUserConfiguration()
		{
			DirectoryInfo cFolderInfo = new DirectoryInfo(Path.GetDirectoryName(GetUserFilePath()));
			if(!cFolderInfo.Exists)
			{
				cFolderInfo.Create();
			}
			if(File.Exists(GetSystemDefaultFilePath()))
			{
				File.Copy(GetSystemDefaultFilePath(), GetUserFilePath(), true);
			}
			else
			{
				using(Stream oDefaultConfigStream = MResource.GetStream("DevicePanelUI.Schema.DefaultMotionConfig.xml"))
				{
					using(FileStream oStream = new FileStream(GetUserFilePath(), FileMode.Create))
					{
						byte[] aBuffer = new byte[8192];
						int nRead;
						while((nRead = oDefaultConfigStream.Read(aBuffer, 0, aBuffer.Length)) != 0)
						{
							oStream.Write(aBuffer, 0, nRead);
						}
					}
				}
			}
		}
	}
}
