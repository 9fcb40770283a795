/*
 * Models one actuator axis read from an XML node whose parent must be an ActuatorControlModule,
 * and turns that parent's Index into the "Interface N" text. Attributes are parsed once in the
 * constructor. UpdateComponent later merges a freshly parsed Actuator into this one and keeps
 * known values when the new message leaves them blank, zero or null. FillLayout turns the stored
 * values into numbered State rows in m_layout under its lock, and GetAlarmColor reports Red
 * whenever Stroke is 0, which includes a missing Stroke attribute.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace telneno.HWMonitor
{
	public class Actuator : Leaf
	{
		/// <summary>
		/// Built once from the parent's Index, e.g. Index 3 gives "Interface 3"; UpdateComponent
		/// never changes it.
		/// </summary>
		private readonly string m_sAcm;
		/// <summary>
		/// Null when the Stroke attribute is absent; the Stroke property then reads 0 and
		/// FillLayout omits the Stroke row.
		/// </summary>
		private double? m_dStroke;
		private int? m_nMaxSpeed;
		private int? m_nMaxAcceleration;
		private string m_model;
		private int? m_nAcmMotorSlot;
		private string m_sEncoderType;
		private string m_sAxisName;
		private string m_sVersion;

		public Actuator(Composite parent, XmlNode message)
			: base(parent)
		{
			Id = (int)XmlValidationHelper.GetIntXmlAttribut(message, "Index", 0);
			RawStroke = (double)XmlValidationHelper.GetDoubleXmlAttribut(message, "RawStroke", 0);
			m_dStroke = XmlValidationHelper.GetDoubleXmlAttribut(message, "Stroke");
			m_nMaxSpeed = XmlValidationHelper.GetIntXmlAttribut(message, "MaxSpeed");
			m_nMaxAcceleration = XmlValidationHelper.GetIntXmlAttribut(message, "MaxAcceleration");
			TypeName = XmlValidationHelper.GetXmlAttribut(message, "TypeName", "");
			TypeId = XmlValidationHelper.GetIntXmlAttribut(message, "TypeId", 0);
			m_model = XmlValidationHelper.GetXmlAttribut(message, "ModelName", "");
			// An empty or whitespace ModelName falls back to the Model attribute, so either
			// attribute name fills m_model.
			if (string.IsNullOrWhiteSpace(m_model))
			{
				m_model = XmlValidationHelper.GetXmlAttribut(message, "Model", "");
			}
			m_nAcmMotorSlot = XmlValidationHelper.GetIntXmlAttribut(message, "AcmMotorSlot", null);
			m_sEncoderType = XmlValidationHelper.GetXmlAttribut(message, "EncoderTypeName", null);
			Location = new Location(XmlValidationHelper.GetXmlAttribut(message, "Location", ""));

			// The cast throws InvalidCastException unless the parent is an ActuatorControlModule,
			// which is how ActuatorControlModule builds its children.
			ActuatorControlModule oParent = (ActuatorControlModule)parent;
			m_sAcm = string.Format(CultureInfo.InvariantCulture, "Interface {0}", oParent.Index.ToString(CultureInfo.InvariantCulture));
			m_sAxisName = XmlValidationHelper.GetXmlAttribut(message, "AxisName", "");
			m_sVersion = XmlValidationHelper.GetXmlAttribut(message, "Version", "");
			Serial = XmlValidationHelper.GetXmlAttribut(message, "Serial", "");
			ConfiguredModel = XmlValidationHelper.GetXmlAttribut(message, "ConfiguredModel", "");
			ConfiguredModelName = XmlValidationHelper.GetXmlAttribut(message, "ConfiguredModelName", "");
		}

		/// <summary>
		/// Index and Id are the same value, so ToString prints it twice.
		/// </summary>
		public int Index
		{
			get { return Id; }
		}

		public double RawStroke { get; private set; }
		public double Stroke 
		{ 
			get 
			{
				if (m_dStroke != null)
				{
					return m_dStroke.Value;
				}
				else
				{
					return 0;
				}
			} 
		}
		public Location Location { get; private set; }
		public string TypeName { get; private set; }
		public int? TypeId { get; private set; }
		public int Id { get; private set; }
		public string Serial { get; private set; }
		public string ConfiguredModel { get; private set; }
		public string ConfiguredModelName { get; private set; }

		/// <summary>
		/// Merges values from a newly parsed Actuator: Id and RawStroke only when positive, strings
		/// only when not blank, and nullable fields only when set, so a sparse update keeps what is
		/// already known.
		/// </summary>
		public override void UpdateComponent(Component oNewComponent)
		{
			Actuator oAxis = (Actuator)oNewComponent;
			if (oAxis.Id > 0)
			{
				Id = oAxis.Id;
			}
			if (oAxis.RawStroke > 0)
			{
				RawStroke = oAxis.RawStroke;
			}
			if (oAxis.m_dStroke != null)
			{
				m_dStroke = oAxis.m_dStroke;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.TypeName))
			{
				TypeName = oAxis.TypeName;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.m_model))
			{
				m_model = oAxis.m_model;
			}
			if (oAxis.m_nAcmMotorSlot != null)
			{
				m_nAcmMotorSlot = oAxis.m_nAcmMotorSlot;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.m_sAxisName))
			{
				m_sAxisName = oAxis.m_sAxisName;
			}
			if (!string.IsNullOrWhiteSpace(oAxis.m_sVersion) && m_sVersion != oAxis.m_sVersion)
			{
				m_sVersion = oAxis.m_sVersion;
			}
			// Location is taken only while the current one is still the origin (0,0) and the new
			// one is not, so a known position is never overwritten.
			if (Location.X == 0 && Location.Y == 0 &&
				(oAxis.Location.X != 0 || oAxis.Location.Y != 0))
			{
				Location = oAxis.Location;
			}
		}

		/// <summary>
		/// Rebuilds display rows under the m_layout lock: version rows get ids -1, -2 and so on, so
		/// they cannot clash with the fixed ids 0 to 12 below.
		/// </summary>
		protected override void FillLayout()
		{
			lock (m_layout)
			{
				if (!string.IsNullOrWhiteSpace(m_sVersion))
				{
					int nId = -1;

					// Version is split on ';' and each piece on ':', and only pieces with exactly
					// one colon are kept, e.g. "FW:1.2;HW:3;bad" yields "Version FW" = 1.2 at id
					// -1 and "Version HW" = 3 at id -2.
					foreach (string[] sVersionLines in
						m_sVersion.Split(';')
									.Select(sVersion => sVersion.Split(':'))
									.Where(sValue => sValue.Length == 2))
					{
						FillLayout(nId--, string.Format(CultureInfo.InvariantCulture, "Version {0}", sVersionLines[0].Trim()), (-1), sVersionLines[1].Trim(), "");
					}
				}

				FillLayout(0, "Model", (-1), m_model, "");
				FillLayout(1, "Interface Index", (-1), m_sAcm, "");
				// Uses the nullable field, not the Stroke property, so a missing stroke adds no
				// row instead of showing 0 mm.
				FillLayout(2, "Stroke", (-1), m_dStroke, "mm");
				FillLayout(3, "Type", (-1), TypeName, "");
				FillLayout(4, "Location", (-1), Location.ToString(), "");
				FillLayout(5, "ACM Motor Slot", (-1), m_nAcmMotorSlot, "");
				FillLayout(6, "Encoder Type", (-1), m_sEncoderType, "");
				// Each ", " separator becomes a line break, so "X, Y" shows as two lines.
				FillLayout(7, "Supporting Axis", (-1), m_sAxisName.Replace(", ", "\n"), "");
				FillLayout(8, "Serial", (-1), Serial.ToString(), "");
				FillLayout(9, "Configured Model", (-1), ConfiguredModel.ToString(), "");
				FillLayout(10, "Configured Model Name", (-1), ConfiguredModelName.ToString(), "");
				if (m_nMaxSpeed != null)
				{
					FillLayout(11, "Maximum Speed", (-1), m_nMaxSpeed.Value, "mm/s");
				}
				if (m_nMaxAcceleration != null)
				{
					FillLayout(12, "Maximum Acceleration", (-1), m_nMaxAcceleration.Value, "mm/s²");
				}
			}
		}

		/// <summary>
		/// The three overloads share one rule: a null or empty value adds no row, so absent
		/// attributes leave gaps in the id sequence instead of empty entries.
		/// </summary>
		private void FillLayout(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
		{
			if (string.IsNullOrEmpty(m_sDescription))
			{
				return;
			}
			State oState = new State(nID, m_sName, nValue, m_sDescription, m_unit);
			m_layout.Add(oState.Id, oState);
		}

		private void FillLayout(int nID, string m_sName, int nValue, int? m_sDescription, string m_unit)
		{
			if (m_sDescription == null)
			{
				return;
			}
			State oState = new State(nID, m_sName, nValue, m_sDescription.ToString(), m_unit);
			m_layout.Add(oState.Id, oState);
		}

		private void FillLayout(int nID, string m_sName, int nValue, double? m_sDescription, string m_unit)
		{
			if (m_sDescription == null)
			{
				return;
			}
			State oState = new State(nID, m_sName, nValue, m_sDescription.ToString(), m_unit);
			m_layout.Add(oState.Id, oState);
		}

		/// <summary>
		/// Records the removed child under its key only once, so a repeated removal keeps the first
		/// entry, then drops it from m_children; unlike ActuatorControlModule, no change event is
		/// raised.
		/// </summary>
		public override void RemoveComponent(Component component)
		{
			lock (m_children)
			{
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
			// E.g. TypeName "Linear" and Id 2 give "Linear.2.2".
			return string.Format(CultureInfo.InvariantCulture, "{0}.{1}.{2}", TypeName, Id, Index);
		}

		/// <summary>
		/// The key follows TypeName and Id, so it changes when UpdateComponent replaces either.
		/// </summary>
		public override string GetKey()
		{
			return ToString();
		}

		public override Component.eAlarmColor GetAlarmColor()
		{
			// Stroke is 0 both for a zero value and for a missing attribute, and both show Red;
			// any other stroke defers to the base colour.
			if (Stroke == 0)
			{
				return Component.eAlarmColor.Red;
			}
			return base.GetAlarmColor();
		}

	}
}
