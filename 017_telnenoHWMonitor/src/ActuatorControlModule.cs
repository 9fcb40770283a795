/*
 * Models an actuator control module read from an XML node and owns one Actuator per child node of
 * that message. The constructor parses the module's attributes and builds the children.
 * UpdateComponent merges a newly parsed module into this one without erasing known values.
 * RemoveComponent clears a child's subtree, records the child and raises a REMOVE event, and
 * FillLayout turns the values into State rows with negative ids.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace telneno.HWMonitor
{
	/// <summary>
	/// Define an Actuator Control Module
	/// (eg:ACM,AKD)
	/// </summary>
	public class ActuatorControlModule : Composite
	{
		#region Types

		/// <summary>
		/// TypeId text is matched against these names or numbers; Undefined marks a module whose
		/// type was not given or not recognised.
		/// </summary>
		public enum ActuatorControlModuleType
		{
            VirtualACM = 0,
            ACM = 1,
            ACMMaster = 2,
            ACMSlave = 3,
            AKD = 4,
            ScorpionCentral = 5,
			ScorpionEndDriver = 6,
            Undefined = 0xFF
		}

		#endregion Types

		/// <summary>
		/// After construction this stays Undefined only when parsing the TypeId attribute failed.
		/// </summary>
		private ActuatorControlModuleType m_typeId = ActuatorControlModuleType.Undefined;
		string m_sVersion = "N/A";

		public ActuatorControlModule(Composite parent, XmlNode message)
			: base(parent)
		{
			Index = (int)XmlValidationHelper.GetIntXmlAttribut(message, "Index", 0);
			Id = XmlValidationHelper.GetXmlAttribut(message, "Id", "");
			TypeName = XmlValidationHelper.GetXmlAttribut(message, "TypeName", "");
			m_sVersion = XmlValidationHelper.GetXmlAttribut(message, "Version", "");
			// TryParse sets m_typeId to default (VirtualACM) when it fails, so Undefined is assigned
			// again afterwards.
			if (!Enum.TryParse(XmlValidationHelper.GetXmlAttribut(message, "TypeId", ""), true, out m_typeId))
			{
				m_typeId = ActuatorControlModuleType.Undefined;
			}
			Serial = XmlValidationHelper.GetXmlAttribut(message, "Serial", "");
			Model = XmlValidationHelper.GetXmlAttribut(message, "ModelName", "");
			Address = XmlValidationHelper.GetXmlAttribut(message, "AddressDescription", "");
			ConfigurationCode = XmlValidationHelper.GetIntXmlAttribut(message, "ConfigurationCode");


			// Each child node becomes an Actuator with this module as its parent, which Actuator's
			// constructor relies on for its interface text.
			foreach (XmlNode messageChild in message.ChildNodes)
			{
				Children.Add(new Actuator(this, messageChild));
			}
		}

		public int Index { get; private set; }
		public string Id { get; private set; }
		public ActuatorControlModuleType TypeId
		{
			get { return m_typeId; }
		}
		public string TypeName { get; private set; }
		public string Serial { get; private set; }
		public string Model { get; private set; }
		public string Address { get; private set; }
		public int? ConfigurationCode { get; private set; }

		/// <summary>
		/// Only an Index above 0, a TypeId other than Undefined, non-blank strings and a set
		/// ConfigurationCode overwrite the current values.
		/// </summary>
		public override void UpdateComponent(Component oNewComponent)
		{
			ActuatorControlModule oAxis = (ActuatorControlModule)oNewComponent;
			if (oAxis.Index > 0)
			{
				Index = oAxis.Index;
			}
			// Id, Serial and Address default to "", so a blank value leaves the known one, as for
			// TypeName.
			if (!string.IsNullOrWhiteSpace(oAxis.Id))
			{
				Id = oAxis.Id;
			}
			if (oAxis.m_typeId != ActuatorControlModuleType.Undefined)
			{
				m_typeId = oAxis.m_typeId;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.TypeName))
			{
				TypeName = oAxis.TypeName;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.m_sVersion) && m_sVersion != oAxis.m_sVersion)
			{
				m_sVersion = oAxis.m_sVersion;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.Serial))
			{
				Serial = oAxis.Serial;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.Address))
			{
				Address = oAxis.Address;
			}
			if (oAxis.ConfigurationCode != null)
			{
				ConfigurationCode = oAxis.ConfigurationCode;
			}
		}

		public override void RemoveComponent(Component component)
		{
			lock (m_children)
			{
				// Removes the child's own children first through their RemoveComponent, walking
				// ChildrenClone while that child's list is being changed.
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
			// Raised after the lock is released and carries this module as parent, the removed
			// child and REMOVE.
			OnChildModified(new ComponentChangedEventArgs(this, component, ComponentEvent.REMOVE));
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", TypeName, Id, Index);
		}

		/// <summary>
		/// Unlike ToString, the key leaves out Id, e.g. "ACM.2" against "ACM.X7.2", so an update
		/// that changes Id keeps the same key.
		/// </summary>
		public override string GetKey()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", TypeName, Index);
		}

		protected override void FillLayout()
		{
			lock (m_layout)
			{
				// All ids here are negative, and nId is decremented even when a value is empty and
				// its row is skipped; e.g. one version row takes -1, Serial -2 and Type -3 even if
				// Serial is blank.
				int nId = -1;

				foreach (string[] sVersionLines in
					m_sVersion.Split(';')
								.Select(sVersion => sVersion.Split(':'))
								.Where(sValue => sValue.Length == 2))
				{
					FillLayout(nId--, string.Format(CultureInfo.InvariantCulture, "Version {0}", sVersionLines[0].Trim()), (-1), sVersionLines[1].Trim(), "");
				}

				FillLayout(nId--, "Serial", (-1), Serial, "");
				FillLayout(nId--, "Type", (-1), TypeName, "");
				FillLayout(nId--, "Model", (-1), Model, "");
				FillLayout(nId--, "Address", (-1), Address, "");
				if (ConfigurationCode != null)
				{
					FillLayout(nId--, "Configuration Code", (-1), ConfigurationCode.ToString(), "");
				}
			}
		}

		/// <summary>
		/// Skips null or empty values so that no empty rows appear.
		/// </summary>
		private void FillLayout(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
		{
			if (!string.IsNullOrEmpty(m_sDescription))
			{
				State oState = new State(nID, m_sName, nValue, m_sDescription, m_unit);
				m_layout.Add(oState.Id, oState);
			}
		}
	}
}
