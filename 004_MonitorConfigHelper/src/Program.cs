/*
 * Writes the third argument into the "value" attribute of the XML node that the XPath in the
 * second argument picks from the file in the first argument, then restarts a Windows service.
 */
using System.Xml;
using telneno;

namespace MonitorConfigHelper
{
    class Program
    {
        private const string MONITOR_SERVICE_SERVICE_NAME = "TelnenoMotionPlayerMonitor";
        private const int MONITOR_SERVICE_RESTART_TIMEOUT_MS = 30000;

        static void Main(string[] args)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(args[0]);

            // SelectSingleNode returns the first matching node.
            XmlNode settingNode = xmlDoc.SelectSingleNode(args[1]);
            string oldVal = XmlHelper.GetAttributeValue(settingNode, "value");
            string newVal = args[2];

            // Equal values skip both the save and the restart.
            if (oldVal != newVal)
            {
                XmlHelper.AddAttribute(xmlDoc, settingNode, "value", newVal);
                xmlDoc.Save(args[0]);
                WindowsService.RestartService(MONITOR_SERVICE_SERVICE_NAME, MONITOR_SERVICE_RESTART_TIMEOUT_MS);
            }
        }
    }
}
