/*
 * Represents an on/off alarm field whose Value is true only when the XML Value attribute is
 * exactly "1"; it displays as "On" or "Off" followed by Unit.
 */
using System.Globalization;
using System.Xml;

namespace telneno.HWMonitor
{
	public class Alarm : Field
	{
		private readonly bool m_value;

		public Alarm(XmlNode message, Component oParent)
			: base(message, oParent)
		{
			m_value = XmlValidationHelper.GetXmlAttribut(message, "Value", "") == "1";
		}

		public bool Value { get { return m_value; } }

		public override string ValueToString()
		{
			return (Value ? "On" : "Off") + Unit;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", base.ToString(), Value.ToString(CultureInfo.InvariantCulture));
		}
	}
}
