using System;
using System.Globalization;
using System.Xml;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Reads attributes of the monitor service's messages. A missing node or attribute, or a value
    /// that does not parse (invariant culture), gives the default.
    /// </summary>
    public static class XmlValidationHelper
    {
        public static string GetXmlAttribut(XmlNode oNode, string sName, string sDefault)
        {
            XmlAttribute oAttribute = oNode?.Attributes?[sName];
            return oAttribute != null ? oAttribute.Value : sDefault;
        }

        public static int? GetIntXmlAttribut(XmlNode oNode, string sName, int? nDefault = null)
        {
            return int.TryParse(GetXmlAttribut(oNode, sName, null), NumberStyles.Integer, CultureInfo.InvariantCulture, out int nValue) ? nValue : nDefault;
        }

        public static double? GetDoubleXmlAttribut(XmlNode oNode, string sName, double? dDefault = null)
        {
            return double.TryParse(GetXmlAttribut(oNode, sName, null), NumberStyles.Float, CultureInfo.InvariantCulture, out double dValue) ? dValue : dDefault;
        }
    }
}
