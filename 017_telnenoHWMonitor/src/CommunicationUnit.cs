/*
 * Models a communication unit read from an XML node and owns one Platform per child node. Its
 * constructor maps TypeId text to a CommunicationUnitType and reads the name, version and address.
 * UpdateComponent merges the type, type name, version and address from a newer parse when they are
 * set. RemoveComponent empties a child's subtree before recording and dropping it, and FillLayout
 * builds version, address and discoverability rows.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace telneno.HWMonitor
{
	public class CommunicationUnit : Composite
	{
		private readonly string m_sId;
		private readonly string m_sName;
		private string m_sAddress;
		private bool m_bPlatFormDiscoverable;
		private CommunicationUnitType m_typeId = CommunicationUnitType.Unknown;
		string m_sVersion = "N/A";

		public CommunicationUnit(Composite parent, XmlNode message)
			: base(parent)
		{
			m_sId = XmlValidationHelper.GetXmlAttribut(message, "Id", "");
			m_sName = XmlValidationHelper.GetXmlAttribut(message, "Name", "");
			// PlatformDiscoverable defaults to "1", so a missing attribute means true, and any
			// value other than exactly "1" means false.
			string sData = XmlValidationHelper.GetXmlAttribut(message, "PlatformDiscoverable", "1");
			m_bPlatFormDiscoverable = sData == "1";
			string sTypeId = XmlValidationHelper.GetXmlAttribut(message, "TypeId", "");
			// Matching is by exact text, so "1" to "4" map to a type and anything else, e.g. "01"
			// or "", gives Unknown.
			if (sTypeId == 1.ToString(CultureInfo.InvariantCulture))
			{
				m_typeId = CommunicationUnitType.KAI;
			}
			else if (sTypeId == 2.ToString(CultureInfo.InvariantCulture))
			{
				m_typeId = CommunicationUnitType.KCU;
			}
			else if (sTypeId == 3.ToString(CultureInfo.InvariantCulture))
			{
				m_typeId = CommunicationUnitType.Scorpion;
			}
			else if (sTypeId == 4.ToString(CultureInfo.InvariantCulture))
			{
				m_typeId = CommunicationUnitType.GenericAudio;
			}
			else
			{
				m_typeId = CommunicationUnitType.Unknown;
			}

			TypeName = XmlValidationHelper.GetXmlAttribut(message, "TypeName", "");
			m_sVersion = XmlValidationHelper.GetXmlAttribut(message, "Version", "");
			m_sAddress = XmlValidationHelper.GetXmlAttribut(message, "AddressDescription", "");

			foreach (XmlNode messageChild in message.ChildNodes)
			{
				Children.Add(new Platform(this, messageChild));
			}
		}

		public string Id { get { return m_sId; } }

		public string Name { get { return m_sName; } }

		public CommunicationUnitType TypeId
		{
			get { return m_typeId; }
		}

		public string TypeName { get; private set; }

		public string Version { get { return m_sVersion; } }

		public bool PlatformDiscoverable
		{
			get { return m_bPlatFormDiscoverable; }
		}

		/// <summary>
		/// Id, Name and PlatformDiscoverable are kept from the first parse; the other fields are
		/// overwritten only by a known type or non-blank text.
		/// </summary>
		public override void UpdateComponent(Component oNewComponent)
		{
			CommunicationUnit oNewCU = (CommunicationUnit)oNewComponent;
			if (oNewCU.m_typeId != CommunicationUnitType.Unknown)
			{
				m_typeId = oNewCU.m_typeId;
			}
			if (!string.IsNullOrWhiteSpace(oNewCU.TypeName))
			{
				TypeName = oNewCU.TypeName;
			}
			if (!string.IsNullOrWhiteSpace(oNewCU.m_sVersion))
			{
				m_sVersion = oNewCU.m_sVersion;
			}
			if (!string.IsNullOrWhiteSpace(oNewCU.m_sAddress))
			{
				m_sAddress = oNewCU.m_sAddress;
			}
		}

		/// <summary>
		/// Same steps as ActuatorControlModule.RemoveComponent, except that no change event is
		/// raised here.
		/// </summary>
		public override void RemoveComponent(Component component)
		{
			lock (m_children)
			{
				foreach (Component oChildComponent in component.ChildrenClone)
				{
					component.RemoveComponent(oChildComponent);
				}
				string sKey = component.GetKey();
				if (!oListRemoved.ContainsKey(sKey))
				{
					oListRemoved.Add(sKey, component);
				}

				m_children.Remove(component);
			}
		}

		public override string ToString()
		{
			// A State named "Associated device" takes priority over TypeName as the label, giving
			// "<its description>: <Id>".
			State oState = States.FirstOrDefault(p => p.Name == "Associated device");
			if (oState != null)
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", oState.Description, Id);
			}
			else
			{
				return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", TypeName, Id);
			}
		}

		public override string GetKey()
		{
			// Only Id forms the key, so units with the same Id share a key.
			return string.Format(CultureInfo.InvariantCulture, "{0}", Id);
		}

		protected override void FillLayout()
		{
			lock (m_layout)
			{
				int nId = -1;

				foreach (string[] sVersionLines in
					m_sVersion.Split(';')
								.Select(sVersion => sVersion.Split(':'))
								.Where(sValue => sValue.Length == 2))
				{
					FillLayout(nId--, string.Format(CultureInfo.InvariantCulture, "Version {0}", sVersionLines[0].Trim()), (-1), sVersionLines[1].Trim(), "");
				}

				FillLayout(nId--, "Address", (-1), m_sAddress, "");
				// bool.ToString gives "True" or "False", so this row is always present.
				FillLayout(nId--, "Platform Discoverable", (-1), m_bPlatFormDiscoverable.ToString(), "");
			}
		}

		private void FillLayout(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
		{
			if (string.IsNullOrEmpty(m_sDescription))
			{
				return;
			}
			State oState = new State(nID, m_sName, nValue, m_sDescription, m_unit);
			m_layout.Add(oState.Id, oState);
		}
	}
}
