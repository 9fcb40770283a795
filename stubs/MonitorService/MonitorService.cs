// STAND-IN for the TELNENO monitor service, which is not part of this repository. It listens on
// 127.0.0.1:40001 and speaks its wire: one XML message per CRLF-terminated line, requests
// <Request Cmd="..." .../>, answers <Reply Cmd="..." ...>. It keeps the software parameters that
// SetSoftwareParameter writes (FieldId 6000 is the platform's default mode) and answers
// GetSoftwareParameter with them.
// Usage: MonitorService.exe [default mode]
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace Stubs.MonitorService;

public partial class MonitorService : IDisposable {

    public const int PORT = 40001;

    private readonly TcpListener m_oListener;
    private readonly List<NetworkStream> m_cClients = new List<NetworkStream>();

    public MonitorService(int nPort = PORT) {
        m_oListener = new TcpListener(IPAddress.Loopback, nPort);
        m_oListener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)m_oListener.LocalEndpoint).Port;

    /// <summary>Software parameters by field id.</summary>
    public Dictionary<string, string> SoftwareParameters { get; } = new Dictionary<string, string> { ["6000"] = "0" };

    /// <summary>Each request line received.</summary>
    public List<string> Requests { get; } = new List<string>();

    public static void Main(string[] aArgs) {
        using (var oService = new MonitorService()) {
            if (aArgs.Length > 0) { oService.SoftwareParameters["6000"] = aArgs[0]; }
            Configure(oService, aArgs);
            Console.WriteLine("Monitor service stand-in listening on 127.0.0.1:" + PORT);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    static partial void Configure(MonitorService oService, string[] aArgs);

    public virtual void Dispose() {
        m_oListener.Stop();
        lock (m_cClients) {
            foreach (NetworkStream oStream in m_cClients) { oStream.Close(); }
        }
    }

    private void Accept() {
        try {
            while (true) {
                TcpClient oClient = m_oListener.AcceptTcpClient();
                new Thread(() => Serve(oClient.GetStream())) { IsBackground = true }.Start();
            }
        } catch (SocketException) { } catch (ObjectDisposedException) { }
    }

    private void Serve(NetworkStream oStream) {
        lock (m_cClients) { m_cClients.Add(oStream); }
        try {
            var oReader = new StreamReader(oStream, Encoding.UTF8);
            for (string sLine = oReader.ReadLine(); sLine != null; sLine = oReader.ReadLine()) {
                if (sLine.Trim().Length == 0) { continue; }
                lock (Requests) { Requests.Add(sLine); }
                var oRequest = new XmlDocument();
                oRequest.LoadXml(sLine);
                string sReply = Answer((XmlElement)oRequest.SelectSingleNode("Request"));
                if (sReply != null) { Send(oStream, sReply); }
            }
        } catch (IOException) { } catch (ObjectDisposedException) { } catch (XmlException) { } finally {
            lock (m_cClients) { m_cClients.Remove(oStream); }
            oStream.Close();
        }
    }

    /// <summary>Sends one message to every connected client.</summary>
    public void Notify(string sMessage) {
        lock (m_cClients) {
            foreach (NetworkStream oStream in m_cClients.ToList()) { Send(oStream, sMessage); }
        }
    }

    private static void Send(NetworkStream oStream, string sMessage) {
        byte[] aLine = Encoding.UTF8.GetBytes(sMessage + "\r\n");
        try {
            lock (oStream) { oStream.Write(aLine, 0, aLine.Length); }
        } catch (IOException) { } catch (ObjectDisposedException) { }
    }

    private string Answer(XmlElement oRequest) {
        string sCmd = oRequest?.GetAttribute("Cmd");
        string sField = oRequest?.GetAttribute("FieldId");
        switch (sCmd) {
            case "GetSoftwareParameter":
                lock (SoftwareParameters) {
                    return SoftwareParameters.TryGetValue(sField, out string sValue)
                        ? Reply(sCmd, null, new XElementText("Field", "Id", sField, "Value", sValue))
                        : Reply(sCmd, "Error", "1");
                }
            case "SetSoftwareParameter":
                lock (SoftwareParameters) { SoftwareParameters[sField] = oRequest.GetAttribute("Value"); }
                return Reply(sCmd, "Error", "0", "Value", oRequest.GetAttribute("Value"));
            default:
                return AnswerMore(oRequest);
        }
    }

    /// <summary>Requests beyond the software parameters; none by default.</summary>
    protected virtual string AnswerMore(XmlElement oRequest) => null;

    /// <summary>A Reply element with the given attribute pairs, and a child element if any.</summary>
    protected static string Reply(string sCmd, params object[] aContent) {
        var oDocument = new XmlDocument();
        XmlElement oReply = oDocument.CreateElement("Reply");
        oReply.SetAttribute("Cmd", sCmd);
        for (int i = 0; i < aContent.Length; i++) {
            if (aContent[i] is XElementText oChild) {
                oReply.InnerXml += oChild.Xml;
            } else if (aContent[i] != null) {
                oReply.SetAttribute((string)aContent[i], (string)aContent[i + 1]);
                i++;
            }
        }
        return oReply.OuterXml;
    }

    /// <summary>An element written as text: name and attribute pairs.</summary>
    protected class XElementText {
        public XElementText(string sName, params string[] aAttributes) {
            var oDocument = new XmlDocument();
            XmlElement oElement = oDocument.CreateElement(sName);
            for (int i = 0; i + 1 < aAttributes.Length; i += 2) { oElement.SetAttribute(aAttributes[i], aAttributes[i + 1]); }
            Xml = oElement.OuterXml;
        }
        public string Xml { get; }
    }
}
