/*
 * Turns a raw reply from the monitor service into a typed message. The bytes are decoded, parsed
 * into an XmlDocument, and the Cmd attribute of the root Reply element picks which reply class
 * wraps both the document and its source text. Unknown commands, other root elements or unparsable
 * input give null. The GetXmlValue overloads read the value of an XPath-selected node as text or
 * as an int, falling back to a default; the receive code also uses them to read reply fields.
 */
using System;
using System.Xml;
using System.Text;

namespace telneno.DevicePanelUI
{
    /// <summary>
    /// Base for parsed replies: subclasses fill both the parsed document and the text it was parsed
    /// from, and ToArray re-encodes that text with Encoding.Default.
    /// </summary>
    public abstract class IMessage
    {
        protected XmlDocument m_oCommand;                  
        protected string sCommand;                          

        public XmlDocument Command
        {
            get { return m_oCommand; }
        }

        public string CommandXml
        {
            get { return sCommand; }
        }

        public byte[] ToArray()
        {
            return Encoding.Default.GetBytes(sCommand);    
        }
    }

    public class SetSoftwareParameterReplyMessage : IMessage
    {
        public SetSoftwareParameterReplyMessage(XmlDocument oMessage, string sMessage)
        {
            m_oCommand = oMessage;
            sCommand = sMessage;
        }
    }

    public class GetSoftwareParameterReplyMessage : IMessage
    {
        public GetSoftwareParameterReplyMessage(XmlDocument oMessage, string sMessage)
        {
            m_oCommand = oMessage;
            sCommand = sMessage;
        }
    }

    public class MessageFactory
    {
        public class CommandType
        {
            public const string SetSoftwareParameter = "SetSoftwareParameter";
            public const string GetSoftwareParameter = "GetSoftwareParameter";
        }

        public class MessageType
        {
            public const string Notification = "Notification";
            public const string Reply = "Reply";
        }

        public class HeaderAttributes
        {
            public const string ComUnitId = "CommUnitId";
            public const string Cmd = "Cmd";
            public const string NotificationType = "Type";
            public const string Error = "Error";
        }

        /// <summary>
        /// The default replaces only a missing node; an attribute that is present but empty returns
        /// "" and not sDefault.
        /// </summary>
        public static string GetXmlValue(XmlNode oMessage, string sQuery, string sDefault)
        {
            oMessage.SelectSingleNode(sQuery);

            return GetXmlValue(oMessage, sQuery) ?? sDefault;
        }

        public static string GetXmlValue(XmlNode oMessage, string sQuery)
        {
            XmlNode oNode = oMessage.SelectSingleNode(sQuery);

            return oNode == null ? null : oNode.Value;
        }

        /// <summary>
        /// For example, Value="3" gives 3, while Value="abc" or a missing attribute gives nDefault.
        /// </summary>
        public static int GetXmlValue(XmlNode oMessage, string sQuery, int nDefault)
        {
            string sValue = GetXmlValue(oMessage, sQuery);

            if (sValue == null || !int.TryParse(sValue, out int nValue))
                return nDefault;

            return nValue;
        }

        public static IMessage Build(byte[] aMessage)
        {
            try
            {
                // Any decoding or XML parsing failure is caught and returned as null, and Process
                // ignores null. The monitor service writes its messages in UTF-8.
                string sMessage = Encoding.UTF8.GetString(aMessage);
                return Build(sMessage);
            }
            catch (Exception)
            {
                return null;
            }
        }
            
        /// <summary>
        /// LoadXml throws on malformed XML; only the byte[] overload catches it.
        /// </summary>
        public static IMessage Build(string sMessage)
        {
            XmlDocument oXmlDoc = new XmlDocument();
            oXmlDoc.LoadXml(sMessage);

            return Build(oXmlDoc, sMessage);
        }

        public static IMessage Build(XmlDocument oXmlDoc, string sMessage)
        {
           // Only a root named Reply is matched, so a Request or Notification root yields "" and
           // then null. The match is case-sensitive.
           string sCmd = GetXmlValue(oXmlDoc, string.Format("Reply/@{0}", HeaderAttributes.Cmd), "");

            if (sCmd == CommandType.SetSoftwareParameter)
                return new SetSoftwareParameterReplyMessage(oXmlDoc, sMessage);
            else if (sCmd == CommandType.GetSoftwareParameter)
                return new GetSoftwareParameterReplyMessage(oXmlDoc, sMessage);

            return null;
        }
    }
}
