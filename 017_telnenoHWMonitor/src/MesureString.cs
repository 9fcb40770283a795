using System.Xml;
using System.Globalization;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Measurement that keeps the raw Value text, with an empty string when it is missing.
    /// </summary>
    public class MesureString : Mesure
    {
        private readonly string m_sValue;

        /// <summary>
        /// Initialisation d'un objet MesureString.
        /// </summary>
        public MesureString(XmlNode message, Component oParent)
            : base(message, oParent)
        {

            m_sValue = XmlValidationHelper.GetXmlAttribut(message, "Value", "");
        }

        /// <summary>
        /// Retourne la valeur du mesureString.
        /// </summary>
        public string Value
        {
            get { return m_sValue; }
        }

        /// <summary>
        /// Retourne la valeur du mesureString en string.
        /// </summary>
        public override string ValueToString()
        {
            return Value + Unit;
        }
        
        /// <summary>
        /// Retourne la valeur du mesureString avec son nom en string.
        /// </summary>
        public override string ToString()
        {
            // Gives "Name:Value" without the unit, unlike ValueToString.
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", base.ToString(), Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
