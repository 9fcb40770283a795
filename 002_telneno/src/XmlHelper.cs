using System.Xml;

namespace telneno;

public static class XmlHelper {

    /// <summary>
    /// Returns null when the node or the attribute is missing.
    /// </summary>
    public static string GetAttributeValue(XmlNode oNode, string sAttributeName) {
        return oNode?.Attributes?[sAttributeName]?.Value;
    }

    /// <summary>
    /// Sets the attribute, creating it when the node does not have it yet.
    /// </summary>
    public static void AddAttribute(XmlDocument oDocument, XmlNode oNode, string sAttributeName, string sValue) {
        XmlAttribute oAttribute = oNode.Attributes[sAttributeName] ?? oNode.Attributes.Append(oDocument.CreateAttribute(sAttributeName));
        oAttribute.Value = sValue;
    }
}
