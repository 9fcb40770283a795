using System.Xml;
using System.Globalization;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Measurement whose Value attribute is read as a double, with a default of 0.0.
    /// </summary>
    public class MesureFloat : Mesure
    {
        private readonly double m_dValue;

        /// <summary>
        /// Initialisation d'un objet MesureFloat.
        /// </summary>
        public MesureFloat(XmlNode message, Component oParent)
            : base(message, oParent)
        {
            m_dValue = XmlValidationHelper.GetDoubleXmlAttribut(message, "Value", 0.0).Value;
        }

        /// <summary>
        /// Retourne la valeur du mesureFloat.
        /// </summary>
        public double Value
        {
            get { return m_dValue; }
        }

        /// <summary>
        /// Retourne la valeur du mesureFloat en string.
        /// </summary>
        public override string ValueToString()
        {
            // Invariant culture keeps "." as the decimal separator whatever the machine locale,
            // for example "1.5 V".
            return Value.ToString(CultureInfo.InvariantCulture) + Unit;
        }
        
        /// <summary>
        /// Retourne la valeur du mesureFloat avec son nom en string.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", base.ToString(), Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
