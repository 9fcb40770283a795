/*
 * Base for XML messages that exposes a command both as a parsed document and as raw text, which
 * derived classes fill through the protected fields.
 */
using System;
using System.Xml.Serialization;
using System.Xml;

namespace telneno.HWMonitor
{
    // Interface per messaggi xml
    public abstract class IMessage
    {
        protected IMessage() {}

        protected XmlDocument m_oCommand;
        public XmlDocument Command
        {
            get {  return m_oCommand; }
        }

        protected String sCommand;
        public String CommandXml 
        {
            get {  return sCommand; }
        }

        /// <summary>
        /// GetBytes throws on a null string, so this fails until a derived class sets sCommand.
        /// </summary>
        public byte[] ToArray() {
            return System.Text.Encoding.Default.GetBytes(sCommand);
        }
    }
}
