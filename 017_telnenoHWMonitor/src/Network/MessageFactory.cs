using System;
using System.Xml;

namespace telneno.HWMonitor
{
    /// <summary>
    /// A reply or notification of the monitor service, parsed, with the text it came from.
    /// </summary>
    public abstract class ServiceMessage : IMessage
    {
        protected ServiceMessage(XmlDocument oMessage, string sMessage)
        {
            m_oCommand = oMessage;
            sCommand = sMessage;
        }
    }

    /// <summary>Reply to GetLayout: the CommUnit elements of the layout.</summary>
    public class GetLayoutReplyMessage : ServiceMessage
    {
        public GetLayoutReplyMessage(XmlDocument oMessage, string sMessage) : base(oMessage, sMessage) { }
    }

    /// <summary>Reply to GetStatus: the fields of each unit, platform, ACM and actuator.</summary>
    public class GetStatusReplyMessage : ServiceMessage
    {
        public GetStatusReplyMessage(XmlDocument oMessage, string sMessage) : base(oMessage, sMessage) { }
    }

    /// <summary>The layout changed; Type 2 means the unit CommUnitId is gone.</summary>
    public class NotificationLayoutUpdateMessage : ServiceMessage
    {
        public NotificationLayoutUpdateMessage(XmlDocument oMessage, string sMessage) : base(oMessage, sMessage) { }
    }

    /// <summary>Reply to Enumerate, the new search for the devices of a unit.</summary>
    public class EnumerateMessage : ServiceMessage
    {
        public EnumerateMessage(XmlDocument oMessage, string sMessage) : base(oMessage, sMessage) { }

        /// <summary>The reply's Error code, 0 when the enumeration was done; -1 when absent.</summary>
        public int GetError()
        {
            return XmlValidationHelper.GetIntXmlAttribut(m_oCommand.DocumentElement, MessageFactory.HeaderAttributes.Error, -1).Value;
        }
    }

    /// <summary>
    /// State of the connection with the monitor service, made by the network layer itself:
    /// &lt;Error Status="LOST_CONNECTION" Message="..." /&gt;.
    /// </summary>
    public class GetErrorMessage : ServiceMessage
    {
        public enum StatusType
        {
            LOST_CONNECTION,
            CONNECTION_RESTORED,
        }

        public GetErrorMessage(XmlDocument oMessage, string sMessage) : base(oMessage, sMessage)
        {
            Enum.TryParse(XmlValidationHelper.GetXmlAttribut(oMessage.DocumentElement, "Status", ""), out StatusType eStatus);
            Status = eStatus;
            Message = XmlValidationHelper.GetXmlAttribut(oMessage.DocumentElement, "Message", "");
        }

        public StatusType Status { get; }

        public string Message { get; }

        public static GetErrorMessage Create(StatusType eStatus, string sMessage)
        {
            XmlDocument oDocument = new XmlDocument();
            XmlElement oError = oDocument.CreateElement(MessageFactory.MessageType.Error);
            oError.SetAttribute("Status", eStatus.ToString());
            oError.SetAttribute("Message", sMessage);
            oDocument.AppendChild(oError);
            return new GetErrorMessage(oDocument, oDocument.OuterXml);
        }
    }

    /// <summary>
    /// The monitor service's wire, as in telneno.DevicePanelUI.MessageFactory: one XML message per
    /// CRLF-terminated line, requests &lt;Request Cmd="..." CommUnitId="..." /&gt;, replies
    /// &lt;Reply Cmd="..." CommUnitId="..." Error="..."&gt; and notifications
    /// &lt;Notification Type="..." CommUnitId="..." /&gt;.
    /// </summary>
    public static class MessageFactory
    {
        public static class CommandType
        {
            public const string GetLayout = "GetLayout";
            public const string GetStatus = "GetStatus";
            public const string Enumerate = "Enumerate";
        }

        public static class MessageType
        {
            public const string Request = "Request";
            public const string Reply = "Reply";
            public const string Notification = "Notification";
            public const string Error = "Error";
        }

        public static class HeaderAttributes
        {
            public const string ComUnitId = "CommUnitId";
            public const string Cmd = "Cmd";
            public const string Error = "Error";
        }

        public static string Request(string sCmd, string sCommUnitId)
        {
            XmlDocument oDocument = new XmlDocument();
            XmlElement oRequest = oDocument.CreateElement(MessageType.Request);
            oRequest.SetAttribute(HeaderAttributes.Cmd, sCmd);
            oRequest.SetAttribute(HeaderAttributes.ComUnitId, sCommUnitId ?? "");
            return oRequest.OuterXml;
        }

        /// <summary>
        /// Returns null for a text that is not XML, or a message that none of these types is.
        /// </summary>
        public static IMessage Build(string sMessage)
        {
            XmlDocument oXmlDoc = new XmlDocument();
            try
            {
                oXmlDoc.LoadXml(sMessage);
            }
            catch (XmlException)
            {
                return null;
            }

            XmlElement oRoot = oXmlDoc.DocumentElement;
            switch (oRoot.Name)
            {
                case MessageType.Reply:
                    switch (XmlValidationHelper.GetXmlAttribut(oRoot, HeaderAttributes.Cmd, ""))
                    {
                        case CommandType.GetLayout:
                            return new GetLayoutReplyMessage(oXmlDoc, sMessage);
                        case CommandType.GetStatus:
                            return new GetStatusReplyMessage(oXmlDoc, sMessage);
                        case CommandType.Enumerate:
                            return new EnumerateMessage(oXmlDoc, sMessage);
                    }
                    return null;
                case MessageType.Notification:
                    return new NotificationLayoutUpdateMessage(oXmlDoc, sMessage);
                case MessageType.Error:
                    return new GetErrorMessage(oXmlDoc, sMessage);
                default:
                    return null;
            }
        }
    }
}
