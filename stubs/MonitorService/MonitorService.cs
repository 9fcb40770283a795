// STAND-IN for the TELNENO monitor service, which is not part of this repository. It listens on
// 127.0.0.1:40001 and speaks its wire: one XML message per CRLF-terminated line, requests
// <Request Cmd="..." .../>, replies <Reply Cmd="..." ...>, notifications <Notification Type="..."/>.
// - GetSoftwareParameter / SetSoftwareParameter (FieldId 6000 is the platform's default mode): the
//   values that Set writes are kept and answered by Get.
// - GetLayout, GetStatus and Enumerate are answered from a layout/status file, in the form of the
//   HWMonitor snapshot export: <TelneNo.HWMonitor><Layout>CommUnit...</Layout><Status>CommUnit...
//   </Status></TelneNo.HWMonitor>. When the file changes, each unit that left it is notified with
//   <Notification Type="2" CommUnitId="..."/>, and any other change with Type="1".
// Usage: MonitorService.exe [-m DEFAULT_MODE] [-l LAYOUT_FILE]
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace Stubs.MonitorService;

public class MonitorService : TcpStandIn {

    public const int PORT = 40001;

    private readonly Timer m_oWatch;
    private string m_sLayoutText;

    public MonitorService(int nPort = PORT, string sLayoutFile = null) : base(nPort) {
        LayoutFile = sLayoutFile;
        m_sLayoutText = ReadLayout();
        Listen();
        m_oWatch = new Timer(o => WatchLayout(), null, 200, 200);
    }

    public string LayoutFile { get; }

    /// <summary>Software parameters by field id.</summary>
    public Dictionary<string, string> SoftwareParameters { get; } = new Dictionary<string, string> { ["6000"] = "0" };

    public static void Main(string[] aArgs) {
        int nMode = Array.IndexOf(aArgs, "-m"), nLayout = Array.IndexOf(aArgs, "-l");
        using (var oService = new MonitorService(PORT, nLayout >= 0 ? aArgs[nLayout + 1] : null)) {
            if (nMode >= 0) { oService.SoftwareParameters["6000"] = aArgs[nMode + 1]; }
            Console.WriteLine("Monitor service stand-in listening on 127.0.0.1:" + PORT);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public override void Dispose() {
        m_oWatch.Dispose();
        base.Dispose();
    }

    protected override void Serve(NetworkStream oStream) {
        try {
            var oReader = new StreamReader(oStream, Encoding.UTF8);
            for (string sLine = oReader.ReadLine(); sLine != null; sLine = oReader.ReadLine()) {
                if (sLine.Trim().Length == 0) { continue; }
                var oRequest = new XmlDocument();
                oRequest.LoadXml(sLine);
                string sReply = Answer(oRequest.DocumentElement);
                if (sReply != null) { Send(oStream, sReply); }
            }
        } catch (XmlException) { }
    }

    /// <summary>Sends one message to every connected client.</summary>
    public void Notify(string sMessage) {
        ForEachClient(o => Send(o, sMessage));
    }

    private static void Send(NetworkStream oStream, string sMessage) {
        byte[] aLine = Encoding.UTF8.GetBytes(sMessage + "\r\n");
        try {
            lock (oStream) { oStream.Write(aLine, 0, aLine.Length); }
        } catch (IOException) { } catch (ObjectDisposedException) { }
    }

    private string Answer(XmlElement oRequest) {
        string sCmd = oRequest.GetAttribute("Cmd");
        string sField = oRequest.GetAttribute("FieldId");
        string sUnit = oRequest.GetAttribute("CommUnitId");
        XmlElement oReply = new XmlDocument().CreateElement("Reply");
        oReply.SetAttribute("Cmd", sCmd);
        switch (sCmd) {
            case "GetSoftwareParameter":
                lock (SoftwareParameters) {
                    if (!SoftwareParameters.TryGetValue(sField, out string sValue)) {
                        oReply.SetAttribute("Error", "1");
                        break;
                    }
                    XmlElement oField = (XmlElement)oReply.AppendChild(oReply.OwnerDocument.CreateElement("Field"));
                    oField.SetAttribute("Id", sField);
                    oField.SetAttribute("Value", sValue);
                }
                break;
            case "SetSoftwareParameter":
                lock (SoftwareParameters) { SoftwareParameters[sField] = oRequest.GetAttribute("Value"); }
                oReply.SetAttribute("Error", "0");
                oReply.SetAttribute("Value", oRequest.GetAttribute("Value"));
                break;
            case "GetLayout":
            case "GetStatus":
                oReply.SetAttribute("CommUnitId", sUnit);
                oReply.SetAttribute("Error", "0");
                foreach (XmlNode oUnit in Units(sCmd == "GetLayout" ? "Layout" : "Status").Where(o => sUnit.Length == 0 || Id(o) == sUnit)) {
                    oReply.AppendChild(oReply.OwnerDocument.ImportNode(oUnit, true));
                }
                break;
            case "Enumerate":
                oReply.SetAttribute("CommUnitId", sUnit);
                oReply.SetAttribute("Error", Units("Layout").Any(o => sUnit.Length == 0 || Id(o) == sUnit) ? "0" : "1");
                break;
            default:
                return null;
        }
        return oReply.OuterXml;
    }

    private static string Id(XmlNode oUnit) => oUnit.Attributes?["Id"]?.Value ?? "";

    private string ReadLayout() {
        try {
            return LayoutFile != null && File.Exists(LayoutFile) ? File.ReadAllText(LayoutFile) : "";
        } catch (IOException) {
            return m_sLayoutText;
        }
    }

    /// <summary>The CommUnit elements of the Layout or the Status part of the file.</summary>
    private List<XmlNode> Units(string sPart, string sText = null) {
        var oDocument = new XmlDocument();
        try {
            oDocument.LoadXml(sText ?? m_sLayoutText);
        } catch (XmlException) {
            return new List<XmlNode>();
        }
        return oDocument.DocumentElement.SelectNodes(sPart + "/CommUnit").Cast<XmlNode>().ToList();
    }

    private void WatchLayout() {
        string sText = ReadLayout();
        if (sText == m_sLayoutText) { return; }
        List<string> cBefore = Units("Layout").Select(Id).ToList();
        List<string> cAfter = Units("Layout", sText).Select(Id).ToList();
        List<string> cRemoved = cBefore.Except(cAfter).ToList();
        m_sLayoutText = sText;
        foreach (string sRemoved in cRemoved) {
            Notify("<Notification Type=\"2\" CommUnitId=\"" + sRemoved + "\" />");
        }
        // Another change than removals: units added, or units that changed.
        if (cRemoved.Count == 0 || cAfter.Except(cBefore).Any()) {
            Notify("<Notification Type=\"1\" CommUnitId=\"\" />");
        }
    }
}
