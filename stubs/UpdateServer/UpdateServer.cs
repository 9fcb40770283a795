// STAND-IN for the HEMC update server, which cannot be reached from here. It is a small HTTP server
// on 127.0.0.1 that the updater reaches as its proxy (http_proxy), so the URL in the program stays
// as it is. /hemc/?Build=B&Embedded=E is answered "OK" when B is the version it offers, else
// "url;version;md5" (the MD5 of its file as hex pairs joined by '-', the form UpdateHemc computes).
// The url, /hemc/files/<file name> on the same host, serves the file and honours "Range: bytes=N-".
// Usage: UpdateServer.exe PORT VERSION FILE (port 0: any free port)
using System.Security.Cryptography;

namespace Stubs.UpdateServer;

public class UpdateServer : IDisposable {

    private readonly TinyHttpServer m_oServer;

    public UpdateServer(int nPort, string sVersion, string sFilePath) {
        Version = sVersion;
        FilePath = sFilePath;
        using (var oStream = File.OpenRead(sFilePath)) {
            Md5 = BitConverter.ToString(MD5.Create().ComputeHash(oStream));
        }
        m_oServer = new TinyHttpServer(nPort, Answer);
    }

    public int Port => m_oServer.Port;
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
        m_oServer.Dispose();
    }

    private HttpResponse Answer(HttpRequest oRequest) {
        string sRange = oRequest.Header("Range");
        lock (Requests) { Requests.Add(oRequest.Url + (sRange != null ? " " + sRange : "")); }

        string sFileUrlPath = "/hemc/files/" + Path.GetFileName(FilePath);
        string sBuild = oRequest.Url.AbsolutePath == "/hemc/" ? HttpRequest.Field(oRequest.Url.Query, "Build") : null;
        if (sBuild != null) {
            return HttpResponse.Text(200, "OK", sBuild == Version ? "OK" : "http://" + oRequest.Url.Authority + sFileUrlPath + ";" + Version + ";" + Md5);
        }
        if (oRequest.Url.AbsolutePath != sFileUrlPath) {
            return HttpResponse.Text(404, "Not Found", "");
        }

        byte[] aFile = File.ReadAllBytes(FilePath);
        if (sRange == null) {
            return new HttpResponse { Body = aFile };
        }
        long lStart = long.Parse(sRange.Substring("bytes=".Length).TrimEnd('-'));
        if (lStart >= aFile.Length) {
            return new HttpResponse { Status = 416, Reason = "Requested Range Not Satisfiable", Headers = { "Content-Range: bytes */" + aFile.Length } };
        }
        return new HttpResponse { Status = 206, Reason = "Partial Content", Headers = { "Content-Range: bytes " + lStart + "-" + (aFile.Length - 1) + "/" + aFile.Length }, Body = aFile.Skip((int)lStart).ToArray() };
    }
}
