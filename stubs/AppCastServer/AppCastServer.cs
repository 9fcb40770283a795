// STAND-IN for the appcast server of the Motion Core updater, which cannot be reached from here.
// An HTTP server on 127.0.0.1 that serves /MotionCore.xml, an appcast (RSS) with one item whose
// enclosure gives the version it offers and the url of its archive, /MotionCore.zip. The panel
// reaches it through the registry value HKLM\SOFTWARE\TELNENO\Motion Core AppCast.
// Usage: AppCastServer.exe PORT VERSION [ARCHIVE.zip]

namespace Stubs.AppCastServer;

public class AppCastServer : IDisposable {

    private readonly TinyHttpServer m_oServer;

    public AppCastServer(int nPort, string sVersion, string sArchivePath = null) {
        Version = sVersion;
        ArchivePath = sArchivePath;
        m_oServer = new TinyHttpServer(nPort, Answer);
        Url = "http://127.0.0.1:" + m_oServer.Port + "/";
    }

    public string Url { get; }
    public string Version { get; }
    public string ArchivePath { get; }
    /// <summary>The paths requested, in order.</summary>
    public List<string> Requests { get; } = new List<string>();

    public static void Main(string[] aArgs) {
        using (var oServer = new AppCastServer(int.Parse(aArgs[0]), aArgs[1], aArgs.Length > 2 ? aArgs[2] : null)) {
            Console.WriteLine("Appcast stand-in: " + oServer.Url + "MotionCore.xml");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Dispose() {
        m_oServer.Dispose();
    }

    private HttpResponse Answer(HttpRequest oRequest) {
        string sPath = oRequest.Url.AbsolutePath;
        lock (Requests) { Requests.Add(sPath); }
        if (sPath == "/MotionCore.xml") {
            return HttpResponse.Text(200, "OK",
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" +
                "<title>Motion Core</title><item><title>Motion Core " + Version + "</title>" +
                "<enclosure url=\"" + Url + "MotionCore.zip\" sparkle:version=\"" + Version + "\" type=\"application/octet-stream\" />" +
                "</item></channel></rss>", "application/xml");
        }
        if (sPath == "/MotionCore.zip" && ArchivePath != null) {
            return new HttpResponse { Body = File.ReadAllBytes(ArchivePath) };
        }
        return HttpResponse.Text(404, "Not Found", "");
    }
}
