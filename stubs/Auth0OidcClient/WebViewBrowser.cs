// STAND-IN for the web views of Auth0.OidcClient (Windows Forms). The window that the factory
// makes is shown while the browser follows the sign-in service's answers from the start URL until
// the service sends it to the end URL; the pages themselves are not rendered. Closing the window
// first cancels; a page that cannot be reached is an HTTP error.
using System.Net.Http;
using System.Windows.Forms;
using IdentityModel.OidcClient.Browser;
using Microsoft.Win32;

namespace Auth0.OidcClient;

public class WebViewBrowser : IBrowser {

    private readonly Func<Form> m_fFormFactory;

    public WebViewBrowser(Func<Form> fFormFactory) {
        m_fFormFactory = fFormFactory;
    }

    public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default) {
        using (Form oForm = m_fFormFactory())
        using (var oHttp = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })) {
            var oClosed = new TaskCompletionSource<bool>();
            oForm.FormClosed += (s, e) => oClosed.TrySetResult(true);
            if (options.DisplayMode == DisplayMode.Visible) {
                oForm.Show();
            }

            Uri oUrl = new Uri(options.StartUrl);
            for (int nPage = 0; nPage < 10; nPage++) {
                Task<HttpResponseMessage> oPage = oHttp.GetAsync(oUrl, cancellationToken);
                if (await Task.WhenAny(oPage, oClosed.Task) == oClosed.Task) {
                    return new BrowserResult { ResultType = BrowserResultType.UserCancel };
                }
                HttpResponseMessage oResponse;
                try {
                    oResponse = await oPage;
                } catch (HttpRequestException e) {
                    // A web view does not throw for a page it cannot load: it answers with an error.
                    return new BrowserResult { ResultType = BrowserResultType.HttpError, Error = e.Message };
                }
                if (oResponse.Headers.Location == null) {
                    return new BrowserResult { ResultType = BrowserResultType.HttpError, Error = ((int)oResponse.StatusCode).ToString() };
                }
                oUrl = new Uri(oUrl, oResponse.Headers.Location);
                if (oUrl.ToString().StartsWith(options.EndUrl, StringComparison.OrdinalIgnoreCase)) {
                    return new BrowserResult { ResultType = BrowserResultType.Success, Response = oUrl.ToString() };
                }
            }
            return new BrowserResult { ResultType = BrowserResultType.HttpError, Error = "Too many redirects" };
        }
    }
}

public class WebViewBrowserChromium : WebViewBrowser {

    public WebViewBrowserChromium(Func<Form> fFormFactory) : base(fFormFactory) { }

    /// <summary>
    /// The Chromium-based web view needs the WebView2 runtime, which registers its version (pv)
    /// under the EdgeUpdate client key of the runtime.
    /// </summary>
    public static bool IsWebViewIsInstalled() {
        const string CLIENT = @"Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        foreach (string sKey in new[] { @"SOFTWARE\WOW6432Node\" + CLIENT, @"SOFTWARE\" + CLIENT }) {
            using (RegistryKey oKey = Registry.LocalMachine.OpenSubKey(sKey)) {
                string sVersion = oKey?.GetValue("pv") as string;
                if (!string.IsNullOrEmpty(sVersion) && sVersion != "0.0.0.0") { return true; }
            }
        }
        return false;
    }
}
