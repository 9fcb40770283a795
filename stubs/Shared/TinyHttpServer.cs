// Part of the stand-ins of stubs/ (compiled into those that serve HTTP): a small HTTP/1.1 server on
// 127.0.0.1, over TLS when given a certificate, one request per connection. A request target may be
// absolute, as when the server is reached as a proxy.
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Stubs;

public class HttpRequest {
    public string Method;
    public Uri Url;
    public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public string Body;

    public string Header(string sName) => Headers.TryGetValue(sName, out string sValue) ? sValue : null;

    /// <summary>The value of a query or form (application/x-www-form-urlencoded) field, or null.</summary>
    public static string Field(string sEncoded, string sName) {
        foreach (string sPair in (sEncoded ?? "").TrimStart('?').Split('&')) {
            string[] aPair = sPair.Split(new[] { '=' }, 2);
            if (aPair.Length == 2 && Uri.UnescapeDataString(aPair[0]) == sName) { return Uri.UnescapeDataString(aPair[1].Replace('+', ' ')); }
        }
        return null;
    }
}

public class HttpResponse {
    public int Status = 200;
    public string Reason = "OK";
    public List<string> Headers = new List<string>();
    public byte[] Body = new byte[0];

    public static HttpResponse Text(int nStatus, string sReason, string sBody, string sType = "text/plain") {
        var oResponse = new HttpResponse { Status = nStatus, Reason = sReason, Body = Encoding.UTF8.GetBytes(sBody) };
        oResponse.Headers.Add("Content-Type: " + sType);
        return oResponse;
    }

    public static HttpResponse Redirect(string sLocation) {
        var oResponse = new HttpResponse { Status = 302, Reason = "Found" };
        oResponse.Headers.Add("Location: " + sLocation);
        return oResponse;
    }
}

public sealed class TinyHttpServer : IDisposable {

    private readonly TcpListener m_oListener;
    private readonly Func<HttpRequest, HttpResponse> m_fHandler;
    private readonly X509Certificate2 m_oCertificate;

    public TinyHttpServer(int nPort, Func<HttpRequest, HttpResponse> fHandler, X509Certificate2 oCertificate = null) {
        m_fHandler = fHandler;
        m_oCertificate = oCertificate;
        m_oListener = new TcpListener(IPAddress.Loopback, nPort);
        m_oListener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)m_oListener.LocalEndpoint).Port;

    public void Dispose() {
        m_oListener.Stop();
    }

    private void Accept() {
        try {
            while (true) {
                TcpClient oClient = m_oListener.AcceptTcpClient();
                new Thread(() => Serve(oClient)) { IsBackground = true }.Start();
            }
        } catch (SocketException) { } catch (ObjectDisposedException) { } catch (InvalidOperationException) { }
    }

    private void Serve(TcpClient oClient) {
        using (oClient) {
            try {
                Stream oStream = oClient.GetStream();
                if (m_oCertificate != null) {
                    var oTls = new SslStream(oStream);
                    oTls.AuthenticateAsServer(m_oCertificate, false, System.Security.Authentication.SslProtocols.Tls12, false);
                    oStream = oTls;
                }
                HttpRequest oRequest = Read(oStream, m_oCertificate != null ? "https" : "http");
                HttpResponse oResponse = m_fHandler(oRequest);
                byte[] aHead = Encoding.ASCII.GetBytes("HTTP/1.1 " + oResponse.Status + " " + oResponse.Reason + "\r\nContent-Length: " + oResponse.Body.Length + "\r\n"
                    + string.Concat(oResponse.Headers.Select(s => s + "\r\n")) + "Connection: close\r\n\r\n");
                oStream.Write(aHead, 0, aHead.Length);
                oStream.Write(oResponse.Body, 0, oResponse.Body.Length);
                oStream.Flush();
            } catch (IOException) { } catch (System.Security.Authentication.AuthenticationException) { }
        }
    }

    private static HttpRequest Read(Stream oStream, string sScheme) {
        var oRequest = new HttpRequest();
        string[] aRequestLine = ReadLine(oStream).Split(' ');
        for (string sLine = ReadLine(oStream); sLine.Length > 0; sLine = ReadLine(oStream)) {
            int nColon = sLine.IndexOf(':');
            oRequest.Headers[sLine.Substring(0, nColon)] = sLine.Substring(nColon + 1).Trim();
        }
        oRequest.Method = aRequestLine[0];
        oRequest.Url = new Uri(new Uri(sScheme + "://" + (oRequest.Header("Host") ?? "localhost")), aRequestLine[1]);
        byte[] aBody = new byte[int.TryParse(oRequest.Header("Content-Length"), out int nLength) ? nLength : 0];
        for (int nRead = 0; nRead < aBody.Length;) {
            int n = oStream.Read(aBody, nRead, aBody.Length - nRead);
            if (n == 0) { break; }
            nRead += n;
        }
        oRequest.Body = Encoding.UTF8.GetString(aBody);
        return oRequest;
    }

    /// <summary>Reads a CRLF-terminated line byte by byte, so the body that follows stays unread.</summary>
    private static string ReadLine(Stream oStream) {
        var oLine = new StringBuilder();
        for (int b = oStream.ReadByte(); b >= 0 && b != '\n'; b = oStream.ReadByte()) {
            if (b != '\r') { oLine.Append((char)b); }
        }
        return oLine.ToString();
    }
}
