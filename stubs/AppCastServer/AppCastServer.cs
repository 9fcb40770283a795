// STAND-IN for the appcast server of the Motion Core updater, which cannot be reached from here.
// An HTTP server on 127.0.0.1 that serves /MotionCore.xml, an appcast (RSS) with one item whose
// enclosure gives the version it offers and the url of its archive, /MotionCore.zip. The panel
// reaches it through the registry value HKLM\SOFTWARE\TELNENO\Motion Core AppCast.
// Usage: AppCastServer.exe PORT VERSION [ARCHIVE.zip]
using System.Net;
using System.Text;

namespace Stubs.AppCastServer;

public class AppCastServer : IDisposable {

    private readonly HttpListener m_oListener = new HttpListener();

    public AppCastServer(int nPort, string sVersion, string sArchivePath = null) {
        Version = sVersion;
        ArchivePath = sArchivePath;
        Url = "http://127.0.0.1:" + nPort + "/";
        m_oListener.Prefixes.Add(Url);
        m_oListener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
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
        m_oListener.Close();
    }

    private void Serve() {
        try {
            while (true) {
                HttpListenerContext oContext = m_oListener.GetContext();
                string sPath = oContext.Request.Url.AbsolutePath;
                lock (Requests) { Requests.Add(sPath); }
                byte[] aBody = null;
                if (sPath == "/MotionCore.xml") {
                    aBody = Encoding.UTF8.GetBytes(
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                        "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>" +
                        "<title>Motion Core</title><item><title>Motion Core " + Version + "</title>" +
                        "<enclosure url=\"" + Url + "MotionCore.zip\" sparkle:version=\"" + Version + "\" type=\"application/octet-stream\" />" +
                        "</item></channel></rss>");
                } else if (sPath == "/MotionCore.zip" && ArchivePath != null) {
                    aBody = File.ReadAllBytes(ArchivePath);
                }
                oContext.Response.StatusCode = aBody == null ? 404 : 200;
                if (aBody != null) { oContext.Response.OutputStream.Write(aBody, 0, aBody.Length); }
                oContext.Response.Close();
            }
        } catch (HttpListenerException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
    }
}
