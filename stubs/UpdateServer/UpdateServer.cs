// STAND-IN for the HEMC update server, which cannot be reached from here. It is a small HTTP server
// on 127.0.0.1 that the updater reaches as its proxy (http_proxy), so the URL in the program stays
// as it is. /hemc/?Build=B&Embedded=E is answered "OK" when B is the version it offers, else
// "url;version;md5" (the MD5 of its file as hex pairs joined by '-', the form UpdateHemc computes).
// The url, /hemc/files/<file name> on the same host, serves the file and honours "Range: bytes=N-".
// Usage: UpdateServer.exe PORT VERSION FILE (port 0: any free port)
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.UpdateServer;

public class UpdateServer : IDisposable {

    private readonly TcpListener m_oListener;

    public UpdateServer(int nPort, string sVersion, string sFilePath) {
        Version = sVersion;
        FilePath = sFilePath;
        using (var oStream = File.OpenRead(sFilePath)) {
            Md5 = BitConverter.ToString(MD5.Create().ComputeHash(oStream));
        }
        m_oListener = new TcpListener(IPAddress.Loopback, nPort);
        m_oListener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)m_oListener.LocalEndpoint).Port;
    public string Version { get; }
    public string FilePath { get; }
    /// <summary>The checksum announced with the update; a test may announce a wrong one.</summary>
    public string Md5 { get; set; }
    /// <summary>Each request received: its URL, and its Range header if any.</summary>
    public List<string> Requests { get; } = new List<string>();

    public static void Main(string[] aArgs) {
        using (new UpdateServer(int.Parse(aArgs[0]), aArgs[1], aArgs[2])) {
            Console.WriteLine("Update server stand-in: use http_proxy=http://127.0.0.1:" + aArgs[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Dispose() {
        m_oListener.Stop();
    }

    private void Accept() {
        try {
            while (true) {
                TcpClient oClient = m_oListener.AcceptTcpClient();
                new Thread(() => Serve(oClient)) { IsBackground = true }.Start();
            }
        } catch (SocketException) { } catch (ObjectDisposedException) { }
    }

    private void Serve(TcpClient oClient) {
        using (oClient)
        using (NetworkStream oStream = oClient.GetStream()) {
            try {
                var oReader = new StreamReader(oStream, Encoding.ASCII);
                // The request target is absolute when the server is used as a proxy.
                string[] aRequestLine = oReader.ReadLine().Split(' ');
                var cHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                for (string sLine = oReader.ReadLine(); !string.IsNullOrEmpty(sLine); sLine = oReader.ReadLine()) {
                    int nColon = sLine.IndexOf(':');
                    cHeaders[sLine.Substring(0, nColon)] = sLine.Substring(nColon + 1).Trim();
                }
                Uri oUrl = new Uri(new Uri("http://" + (cHeaders.TryGetValue("Host", out string sHost) ? sHost : "localhost")), aRequestLine[1]);
                cHeaders.TryGetValue("Range", out string sRange);
                lock (Requests) { Requests.Add(oUrl + (sRange != null ? " " + sRange : "")); }
                Answer(oStream, oUrl, sRange);
            } catch (IOException) { }
        }
    }

    private void Answer(Stream oStream, Uri oUrl, string sRange) {
        string sFileUrlPath = "/hemc/files/" + Path.GetFileName(FilePath);
        string sBuild = oUrl.AbsolutePath == "/hemc/" ? Query(oUrl, "Build") : null;
        if (sBuild != null) {
            string sAnswer = sBuild == Version ? "OK" : "http://" + oUrl.Authority + sFileUrlPath + ";" + Version + ";" + Md5;
            Write(oStream, "200 OK", null, Encoding.ASCII.GetBytes(sAnswer));
        } else if (oUrl.AbsolutePath == sFileUrlPath) {
            byte[] aFile = File.ReadAllBytes(FilePath);
            if (sRange == null) {
                Write(oStream, "200 OK", null, aFile);
            } else {
                long lStart = long.Parse(sRange.Substring("bytes=".Length).TrimEnd('-'));
                if (lStart >= aFile.Length) {
                    Write(oStream, "416 Requested Range Not Satisfiable", "Content-Range: bytes */" + aFile.Length, new byte[0]);
                } else {
                    Write(oStream, "206 Partial Content", "Content-Range: bytes " + lStart + "-" + (aFile.Length - 1) + "/" + aFile.Length, aFile.Skip((int)lStart).ToArray());
                }
            }
        } else {
            Write(oStream, "404 Not Found", null, new byte[0]);
        }
    }

    private static string Query(Uri oUrl, string sName) {
        foreach (string sPair in oUrl.Query.TrimStart('?').Split('&')) {
            string[] aPair = sPair.Split(new[] { '=' }, 2);
            if (aPair.Length == 2 && aPair[0] == sName) { return Uri.UnescapeDataString(aPair[1]); }
        }
        return null;
    }

    private static void Write(Stream oStream, string sStatus, string sHeader, byte[] aBody) {
        string sHead = "HTTP/1.1 " + sStatus + "\r\nContent-Length: " + aBody.Length + "\r\n" + (sHeader != null ? sHeader + "\r\n" : "") + "Connection: close\r\n\r\n";
        byte[] aHead = Encoding.ASCII.GetBytes(sHead);
        oStream.Write(aHead, 0, aHead.Length);
        oStream.Write(aBody, 0, aBody.Length);
    }
}
