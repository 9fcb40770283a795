using System.Globalization;
using System.Xml;

namespace telneno.HWMonitor
{
    using System;
    
    public class Alarm : Field
    {
        private readonly bool m_value;
        public Alarm(XmlNode message, Component oParent) : base(message, oParent)
        {
            // Only the exact string "1" means on. Anything else, including "true" or a missing
            // attribute, means off.
            m_value = XmlValidationHelper.GetXmlAttribut(message, "Value", "") == "1" ? true : false;
        }
        
        /// <summary>
        /// Gets the value.
        /// </summary>
        /// <value>The value.</value>
        public bool Value
        {
            get { return m_value; }
        }

        /// <summary>
        /// Values to string.
        /// </summary>
        /// <returns>System.String.</returns>
        public override string ValueToString()
        {
            if (!Value)
            {
                return "Off" + Unit;
            }

            return "On" + Unit;
        }

        /// <summary>
        /// To the string.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}:{1}", base.ToString(), Value.ToString(CultureInfo.InvariantCulture));
        }
    }
}
