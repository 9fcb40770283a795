using System.Xml;
using System.Globalization;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Measurement whose Value attribute is read as an int, with a default of 0.
    /// </summary>
    public class MesureInt : Mesure
    {
        private readonly int m_nValue;

        /// <summary>
        /// Initialisation d'un objet MesureInt.
        /// </summary>
        public MesureInt(XmlNode message, Component oParent)
            : base(message, oParent)
        {
            m_nValue = XmlValidationHelper.GetIntXmlAttribut(message, "Value", 0).Value;
        }

        /// <summary>
        /// Retourne la valeur du mesureInt.
        /// </summary>
        public int Value
        {
            get { return m_nValue; }
        }

        /// <summary>
        /// Retourne la valeur du mesure en string.
        /// </summary>
        public override string ValueToString()
        {
            // Invariant formatting followed by the spaced unit, for example "42 mA".
            return Value.ToString(CultureInfo.InvariantCulture) + Unit;
        }
        
        /// <summary>
        /// Retourne la valeur du mesureInt avec son nom en string.
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", base.ToString(), Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
