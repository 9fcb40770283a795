// STAND-IN for the TELNENO Connect sign-in service (an Auth0 tenant), which is not rebuilt: an
// HTTPS server on 127.0.0.1 whose domain is localhost:PORT. /authorize signs the configured user in
// at once and sends the browser back to its redirect_uri with a code; /oauth/token exchanges a code
// (grant authorization_code) or a refresh token it issued (grant refresh_token) for an access token,
// a new refresh token and an ID token (an unsigned JWT) whose name claim is the user's name; a
// refresh token it did not issue, or one revoked by RevokeAll, is refused with 403. /v2/logout sends
// the browser to returnTo. Its certificate is self-signed for localhost, made with openssl in
// SIGNIN_CERT_DIR (default ~/.local/share/telneno-signin) and added to Mono's trust store.
// Usage: SignInService.exe PORT "USER NAME"
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Stubs.SignInService;

public class SignInService : IDisposable {

    private readonly TinyHttpServer m_oServer;
    private readonly HashSet<string> m_cCodes = new HashSet<string>();
    private readonly HashSet<string> m_cRefreshTokens = new HashSet<string>();

    public SignInService(int nPort, string sUserName) {
        UserName = sUserName;
        m_oServer = new TinyHttpServer(nPort, Answer, Certificate());
    }

    public string Domain => "localhost:" + m_oServer.Port;
    public string UserName { get; set; }
    /// <summary>Each request: its method and path.</summary>
    public List<string> Requests { get; } = new List<string>();

    public static void Main(string[] aArgs) {
        using (var oService = new SignInService(int.Parse(aArgs[0]), aArgs[1])) {
            Console.WriteLine("Sign-in service stand-in, domain " + oService.Domain);
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public void Dispose() {
        m_oServer.Dispose();
    }

    /// <summary>Refuses every refresh token issued so far.</summary>
    public void RevokeAll() {
        lock (m_cRefreshTokens) { m_cRefreshTokens.Clear(); }
    }

    private HttpResponse Answer(HttpRequest oRequest) {
        lock (Requests) { Requests.Add(oRequest.Method + " " + oRequest.Url.AbsolutePath); }
        switch (oRequest.Url.AbsolutePath) {
            case "/authorize":
                string sCode = NewToken();
                lock (m_cCodes) { m_cCodes.Add(sCode); }
                return HttpResponse.Redirect(HttpRequest.Field(oRequest.Url.Query, "redirect_uri") + "?code=" + sCode + "&state=" + Uri.EscapeDataString(HttpRequest.Field(oRequest.Url.Query, "state") ?? ""));
            case "/v2/logout":
                return HttpResponse.Redirect(HttpRequest.Field(oRequest.Url.Query, "returnTo"));
            case "/oauth/token" when oRequest.Method == "POST":
                string sGrant = HttpRequest.Field(oRequest.Body, "grant_type");
                bool bGranted;
                if (sGrant == "authorization_code") {
                    lock (m_cCodes) { bGranted = m_cCodes.Remove(HttpRequest.Field(oRequest.Body, "code") ?? ""); }
                } else {
                    lock (m_cRefreshTokens) { bGranted = sGrant == "refresh_token" && m_cRefreshTokens.Remove(HttpRequest.Field(oRequest.Body, "refresh_token") ?? ""); }
                }
                return bGranted ? Tokens(HttpRequest.Field(oRequest.Body, "client_id")) : HttpResponse.Text(403, "Forbidden", "{\"error\":\"invalid_grant\"}", "application/json");
            default:
                return HttpResponse.Text(404, "Not Found", "");
        }
    }

    private HttpResponse Tokens(string sClientId) {
        string sRefreshToken = NewToken();
        lock (m_cRefreshTokens) { m_cRefreshTokens.Add(sRefreshToken); }
        long lNow = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        string sClaims = "{\"iss\":\"https://" + Domain + "/\",\"sub\":\"user|" + Base64Url(Encoding.UTF8.GetBytes(UserName)) + "\",\"aud\":\"" + sClientId + "\",\"iat\":" + lNow + ",\"exp\":" + (lNow + 3600) + ",\"name\":\"" + UserName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"}";
        string sIdToken = Base64Url(Encoding.UTF8.GetBytes("{\"alg\":\"none\",\"typ\":\"JWT\"}")) + "." + Base64Url(Encoding.UTF8.GetBytes(sClaims)) + ".";
        return HttpResponse.Text(200, "OK", "{\"access_token\":\"" + NewToken() + "\",\"refresh_token\":\"" + sRefreshToken + "\",\"id_token\":\"" + sIdToken + "\",\"token_type\":\"Bearer\",\"expires_in\":3600}", "application/json");
    }

    private static string NewToken() => Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");

    private static string Base64Url(byte[] aData) => Convert.ToBase64String(aData).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    /// <summary>
    /// The service's self-signed certificate for localhost, made and trusted on first use.
    /// </summary>
    private static X509Certificate2 Certificate() {
        string sDir = Environment.GetEnvironmentVariable("SIGNIN_CERT_DIR");
        if (string.IsNullOrEmpty(sDir)) { sDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "telneno-signin"); }
        string sPfx = Path.Combine(sDir, "localhost.pfx");
        if (!File.Exists(sPfx)) {
            Directory.CreateDirectory(sDir);
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost,IP:127.0.0.1 -keyout key.pem -out localhost.crt", sDir);
            Run("openssl", "pkcs12 -export -inkey key.pem -in localhost.crt -out localhost.pfx -passout pass:localhost -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1", sDir);
            Run("cert-sync", "--quiet --user localhost.crt", sDir);
        }
        return new X509Certificate2(sPfx, "localhost");
    }

    private static void Run(string sProgram, string sArguments, string sDir) {
        using (Process oProcess = Process.Start(new ProcessStartInfo(sProgram, sArguments) { WorkingDirectory = sDir, UseShellExecute = false, RedirectStandardError = true })) {
            string sError = oProcess.StandardError.ReadToEnd();
            oProcess.WaitForExit();
            if (oProcess.ExitCode != 0) { throw new InvalidOperationException(sProgram + " failed: " + sError); }
        }
    }
}
