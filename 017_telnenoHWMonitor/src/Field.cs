/*
 * Base class for a named value read from the XML attributes Id, Name, Value and Unit, attached to
 * a parent component. Missing attributes fall back to 0 or "". Subclasses override ValueToString
 * and ToString to show their typed value.
 */
using System.Xml;
using System.Collections.Concurrent;

namespace telneno.HWMonitor
{
    public class Field
    {
        protected int m_id;
        private readonly string m_sRawValue = "";
        protected string m_name = "";
        protected string m_sUnit = "";

        /// <summary>
        /// Set les valeurs de l'objet field.
        /// </summary>
        protected Field(XmlNode message, Component oParent)
        {
            Parent = oParent;
            // Reads Id through the nullable helper with a default of 0, then takes its Value.
            m_id = XmlValidationHelper.GetIntXmlAttribut(message, "Id", 0).Value;
            m_name = XmlValidationHelper.GetXmlAttribut(message, "Name", "");
            m_sRawValue = XmlValidationHelper.GetXmlAttribut(message, "Value", "");
            m_sUnit = XmlValidationHelper.GetXmlAttribut(message, "Unit", "");
        }

        /// <summary>
        /// Creation default d'un objet field.
        /// </summary>
        public Field()
        {
            m_sUnit = "";
        }

        public int Id
        {
            get { return m_id; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public string RawValue
        {
            get { return m_sRawValue; }
        }

        public string Unit
        {
            get
            {
                // Adds the leading space for display, so a unit of "V" becomes " V" and a missing
                // unit adds nothing.
                if (m_sUnit.Length != 0)
                    return " " + m_sUnit;
                return "";
            }
        }

        public Component Parent
        {
            get;
            set;
        }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// By default shows the name, because ToString returns Name; subclasses replace this with
        /// their value and unit.
        /// </summary>
        public virtual string ValueToString()
        {
            return ToString();
        }
    }
}
