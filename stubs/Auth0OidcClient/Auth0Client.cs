// STAND-IN for the Auth0 OIDC client for Windows Forms (Auth0.OidcClient), which is not served
// here, with the members that ConnectHelper calls. It runs the authorization code flow against
// https://{Domain}: the browser is sent to /authorize and brought back to {Domain}/mobile with a
// code, which is exchanged at /oauth/token; the user is read from the ID token's claims. Logout
// sends the browser to /v2/logout. The sign-in service itself is the stand-in of stubs/SignInService.
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Security.Claims;
using System.Text.Json;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;

namespace Auth0.OidcClient;

public class Auth0ClientOptions {
    public string Domain { get; set; }
    public string ClientId { get; set; }
    public IBrowser Browser { get; set; }
    public string Scope { get; set; } = "";
}

public class Auth0Client {

    private readonly Auth0ClientOptions m_oOptions;

    public Auth0Client(Auth0ClientOptions oOptions) {
        m_oOptions = oOptions;
    }

    private string Authority => "https://" + m_oOptions.Domain;
    private string RedirectUri => Authority + "/mobile";

    public async Task<LoginResult> LoginAsync(object extraParameters = null, CancellationToken cancellationToken = default, bool dialog = true) {
        string sState = Guid.NewGuid().ToString("N");
        string sScope = ("openid profile " + m_oOptions.Scope).Trim();
        // The authorize request carries no PKCE code challenge and no nonce, and the token request
        // no code verifier. Auth0.OidcClient's underlying OidcClient sends these by default and
        // checks them when the answer comes back.
        BrowserResult oBrowser = await m_oOptions.Browser.InvokeAsync(new BrowserOptions(
            Authority + "/authorize?response_type=code&client_id=" + Uri.EscapeDataString(m_oOptions.ClientId) + "&redirect_uri=" + Uri.EscapeDataString(RedirectUri) + "&scope=" + Uri.EscapeDataString(sScope) + "&state=" + sState,
            RedirectUri) { DisplayMode = dialog ? DisplayMode.Visible : DisplayMode.Hidden }, cancellationToken);
        if (oBrowser.ResultType != BrowserResultType.Success) {
            return new LoginResult(oBrowser.ResultType == BrowserResultType.UserCancel ? "UserCancel" : oBrowser.ResultType.ToString(), oBrowser.Error);
        }

        var cQuery = Query(new Uri(oBrowser.Response).Query);
        if (cQuery.TryGetValue("error", out string sError)) {
            return new LoginResult(sError, cQuery.TryGetValue("error_description", out string sDescription) ? sDescription : null);
        }
        if (!cQuery.TryGetValue("state", out string sReturnedState) || sReturnedState != sState || !cQuery.ContainsKey("code")) {
            return new LoginResult("invalid_response", "The sign-in answer does not match the request.");
        }

        using (var oHttp = new HttpClient()) {
            HttpResponseMessage oResponse = await oHttp.PostAsync(Authority + "/oauth/token", new FormUrlEncodedContent(new Dictionary<string, string> {
                ["grant_type"] = "authorization_code",
                ["client_id"] = m_oOptions.ClientId,
                ["code"] = cQuery["code"],
                ["redirect_uri"] = RedirectUri,
            }), cancellationToken);
            string sBody = await oResponse.Content.ReadAsStringAsync();
            if (!oResponse.IsSuccessStatusCode) {
                return new LoginResult("token_error", sBody);
            }
            JsonElement oTokens = JsonDocument.Parse(sBody).RootElement;
            string sIdToken = oTokens.GetProperty("id_token").GetString();
            // The ID token is only decoded here: its signature, issuer, audience and expiry are
            // not checked. Auth0.OidcClient validates the ID token before it builds the user from
            // its claims.
            var oUser = new ClaimsPrincipal(new ClaimsIdentity(new JwtSecurityToken(sIdToken).Claims, "Auth0", "name", "role"));
            // A token answer without refresh_token makes GetProperty throw KeyNotFoundException in
            // this stub. Auth0.OidcClient instead returns a result whose RefreshToken is null.
            return new Auth0LoginResult(oUser, oTokens.GetProperty("access_token").GetString(), sIdToken, oTokens.GetProperty("refresh_token").GetString());
        }
    }

    public async Task<BrowserResultType> LogoutAsync(bool federated = false, object extraParameters = null, CancellationToken cancellationToken = default, bool dialog = true) {
        BrowserResult oBrowser = await m_oOptions.Browser.InvokeAsync(new BrowserOptions(
            Authority + "/v2/logout?client_id=" + Uri.EscapeDataString(m_oOptions.ClientId) + "&returnTo=" + Uri.EscapeDataString(RedirectUri) + (federated ? "&federated" : ""),
            RedirectUri) { DisplayMode = dialog ? DisplayMode.Visible : DisplayMode.Hidden }, cancellationToken);
        return oBrowser.ResultType;
    }

    private static Dictionary<string, string> Query(string sQuery) {
        return sQuery.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(s => s.Split(new[] { '=' }, 2))
            .ToDictionary(a => Uri.UnescapeDataString(a[0]), a => a.Length > 1 ? Uri.UnescapeDataString(a[1]) : "");
    }

    private class Auth0LoginResult : LoginResult {
        private readonly ClaimsPrincipal m_oUser;
        private readonly string m_sAccessToken, m_sIdentityToken, m_sRefreshToken;

        public Auth0LoginResult(ClaimsPrincipal oUser, string sAccessToken, string sIdentityToken, string sRefreshToken) {
            m_oUser = oUser;
            m_sAccessToken = sAccessToken;
            m_sIdentityToken = sIdentityToken;
            m_sRefreshToken = sRefreshToken;
        }

        public override ClaimsPrincipal User => m_oUser;
        public override string AccessToken => m_sAccessToken;
        public override string IdentityToken => m_sIdentityToken;
        public override string RefreshToken => m_sRefreshToken;
    }
}
