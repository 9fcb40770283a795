/*
 * Keeps one refresh token per environment in the Windows PasswordVault and renews it against the
 * provider's /oauth/token endpoint. Program reads the stored token with TryGetSavedSession and
 * passes it to TryLoginFromSavedSession. That method calls Authorize, stores the returned token on
 * success and deletes the stored one when renewal is refused. The instance owns the HttpClient,
 * and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Auth0.OidcClient;
using System.IdentityModel.Tokens.Jwt;
using Windows.Security.Credentials;
using System.Net.Http;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace telneno.ConnectHelper
{
    [SupportedOSPlatform("windows10.0.10240.0")]
    public class SessionManager : IDisposable
    {
        private const string TAG_DEV = "dev";
        private const string TAG_STAGING = "staging";
        private const string RESSOURCE = "telneno-gc://connect";
        private const string USERNAME = "session";
        private readonly PasswordVault m_oPasswordVault;
        private readonly HttpClient m_oHttpClient;
        private readonly string m_sAuthUrl;
        private readonly string m_sClientId;
        private readonly string m_sScope;
        private readonly string m_sRessource;

        public SessionManager(string sAuthUrl, string sClientId, string sScope)
        {
            m_oPasswordVault = new PasswordVault();
            m_oHttpClient = new HttpClient();
            m_sAuthUrl = sAuthUrl;
            m_sClientId = sClientId;
            m_sScope = sScope;
            // The vault resource is chosen by substring of the domain, checked in order. A domain
            // containing "dev" (e.g. "my-dev-tenant") uses connect-dev. Otherwise a domain
            // containing "staging" uses connect-staging. Anything else, including a null domain,
            // uses the default RESSOURCE.
            m_sRessource = sAuthUrl switch
            {
                { } s when s.Contains(TAG_DEV) => "telneno-gc://connect-dev",
                { } s when s.Contains(TAG_STAGING) => "telneno-gc://connect-staging",
                _ => RESSOURCE
            };
        }

        /// <summary>
        /// Returns (true, false) when renewal worked and (false, true) when the provider answered
        /// 403. It returns the default (false, false) when the request failed with another status
        /// or anything threw. Both refused outcomes delete the stored session, while a thrown
        /// exception leaves it in place.
        /// </summary>
        public async Task<(bool Result, bool Expired)> TryLoginFromSavedSession(
            string sRefreshToken, CancellationToken oCancellationToken = default)
        {
            try
            {
                var oAuthorizeResult = await Authorize(sRefreshToken, oCancellationToken);
                if (oAuthorizeResult == null)
                {
                    DeleteSavedSession();
                    return default;
                }
                if (oAuthorizeResult.Expired)
                {
                    DeleteSavedSession();
                    return (false, true);
                }
                // The response's refresh_token is stored before printing, so the next run renews
                // with that token.
                SaveSession(oAuthorizeResult.RefreshToken);
                
                Console.WriteLine(oAuthorizeResult.Name);
                Console.WriteLine(oAuthorizeResult.AccessToken);
                
                return (true, false);
            }
            catch
            {
                return default;
            }
        }

        public void SaveSession(string sRefreshToken)
        {
            // Stores the token as the password of the fixed USERNAME entry under the environment's
            // resource.
            m_oPasswordVault.Add(new PasswordCredential(m_sRessource, USERNAME, sRefreshToken));
        }

        public void DeleteSavedSession()
        {
            // Retrieve throws when no entry exists, so the catch turns deleting a missing session
            // into a no-op.
            try
            {
                var oPasswordCredential = m_oPasswordVault.Retrieve(m_sRessource, USERNAME);
                m_oPasswordVault.Remove(oPasswordCredential);
            }
            catch
            {
                // ignored
            }
        }

        private async Task<AuthorizeResult> Authorize(string sRefreshToken, CancellationToken oCancellationToken)
        {
            string requestUri = "https://" + m_sAuthUrl + "/oauth/token";
            HttpContent oHttpContent = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("client_id", m_sClientId),
                new KeyValuePair<string, string>("refresh_token", sRefreshToken),
                new KeyValuePair<string, string>("scope", m_sScope),
            });
            var oResponseMessage = await m_oHttpClient.PostAsync(requestUri, oHttpContent, oCancellationToken);
            
            // A 403 Forbidden is reported as an expired session with empty fields. Every other
            // non-success status yields null.
            if (oResponseMessage.StatusCode == System.Net.HttpStatusCode.Forbidden)
            {
                return new AuthorizeResult("", "", "", true);
            }
            if (!oResponseMessage.IsSuccessStatusCode)
            {
                return null;
            }

            using var oContentStream = await oResponseMessage.Content.ReadAsStreamAsync(oCancellationToken);
            using var oDocument = await JsonDocument.ParseAsync(oContentStream, cancellationToken: oCancellationToken);

            // GetProperty throws when a field is absent, and First throws when the decoded ID
            // token has no name claim. Those exceptions propagate to the catch in
            // TryLoginFromSavedSession.
            string sAccesToken = oDocument.RootElement.GetProperty("access_token").GetString();
            string sRefreshToken2 = oDocument.RootElement.GetProperty("refresh_token").GetString();
            var oIdToken = oDocument.RootElement.GetProperty("id_token");
            var securityToken = new JwtSecurityToken(oIdToken.ToString());
            string sName = securityToken.Claims.First(x => x.Type == "name").Value;
            
            return new AuthorizeResult(sName, sAccesToken, sRefreshToken2);
        }

        public bool TryGetSavedSession(out string sRefreshToken)
        {
            // Retrieve throws when nothing is stored under the resource, so the catch reports
            // false with a null token.
            sRefreshToken = null;
            try
            {
                var oPasswordCredential = m_oPasswordVault.Retrieve(m_sRessource, USERNAME);
                sRefreshToken = oPasswordCredential.Password;
                return true;
            }
            catch
            { 
                // ignored
            }
            return false;
        }

        public void Dispose()
        {
            m_oHttpClient.Dispose();
        }
        
        private class AuthorizeResult
        {
            public string Name { get; init; }
            public string AccessToken { get; init; }
            public string RefreshToken { get; init; }
            public bool Expired { get; init; }

            public AuthorizeResult(string sName, string sAccessToken, string sRefreshToken, bool bExpired = false)
            {
                Name = sName;
                AccessToken = sAccessToken;
                RefreshToken = sRefreshToken;
                Expired = bExpired;
            }
        }
    }
}
