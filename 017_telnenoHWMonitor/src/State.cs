/*
 * A field holding an integer state value and a description, read from an XML node or given
 * directly. The overall-state levels run from OK at 0 up to NO_COMM at 40, with NO_DEFINE at -1.
 */
using System.Globalization;
using System.Xml;

namespace telneno.HWMonitor
{
    public class State : Field
    {
        public enum eOverallState
        {
			NO_COMM = 40,
			NO_ACT = 30,
			TRANSITION = 20,
			FAULT = 10,
			OK = 0,
            NO_DEFINE = -1
        }

		public const int OVERALL_STATE = 1;

		private readonly string m_sDescription;
		private readonly int m_value;

		public State(XmlNode message, Component oParent) : base(message, oParent)
		{
            // The last arguments, 0 and an empty string, are the defaults passed to the helper.
            this.m_value = (int)XmlValidationHelper.GetIntXmlAttribut(message, "Value", 0);
            this.m_sDescription = XmlValidationHelper.GetXmlAttribut(message, "Description", "");
        }

        public State(int nID, string m_sName, int nValue, string m_sDescription, string m_unit)
        {
            this.m_id = nID;
            this.m_value = nValue;
            this.m_name = m_sName;
            this.m_sDescription = m_sDescription;
            this.m_sUnit = m_unit;
        }

        public State()
        {
            // -1 equals NO_DEFINE, and the description stays null.
            this.m_value = -1;
        }

		public int Value => m_value;

        public string Description => m_sDescription;

        public override string ValueToString()
		{
			return m_sDescription + Unit;
		}

		public override string ToString()
		{
			// Invariant culture keeps the number free of local formatting, so -1 prints as "-1".
			return $"{base.ToString()}:{Value.ToString(CultureInfo.InvariantCulture)}";
		}
	}
}
