/*
 * Runs one login or logout through Auth0Client in an embedded browser window and turns the outcome
 * into an integer code. The hidden form's Load handler awaits Init, which picks Login or Logout
 * from the options. Each of those builds an IBrowser that opens a centered window with the given
 * title and size, then drives the client. On success, Login prints the user name and access token
 * to standard output and leaves the refresh token in Program.g_sRefreshToken for Program to store.
 */
using System;
using IdentityModel.OidcClient.Browser;
using System.Threading.Tasks;
using System.Windows.Forms;
using Auth0.OidcClient;

namespace telneno.ConnectHelper
{
    /// <summary>
    /// Hidden host form that gives the browser flow a message loop. It stores the flow's result in
    /// Program.nResults, or the exception that ended it in Program.g_oFlowException, then closes
    /// so Application.Run returns.
    /// </summary>
    public class FakeForm : Form
    {
        private readonly CommandLineOptions m_oOpts;
        private System.ComponentModel.IContainer components = null;
        
        /// <summary>
        /// The handlers are hooked before Application.Run shows the form, and the zero client size
        /// keeps the form from taking screen space.
        /// </summary>
        public FakeForm(CommandLineOptions oOpts)
        {
            m_oOpts = oOpts;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(0, 0);
            Load += FakeForm_Load;
            VisibleChanged += FakeForm_VisibleChanged;
        }
        
        /// <summary>
        /// Runs on the UI thread when Application.Run shows the form. Because the await resumes on
        /// that thread, Close runs there after the flow finishes, whether it returned or threw.
        /// That ends the message loop so LaunchForm can read the stored outcome.
        /// </summary>
        private async void FakeForm_Load(object sender, EventArgs e)
        {
            Visible = false; // Hide form window.
            try
            {
                Program.nResults = await Init(m_oOpts);
            }
            catch (Exception oException)
            {
                Program.g_oFlowException = oException;
            }
            Close();
        }
        
        private static async Task<int> Init(CommandLineOptions opts)
        {
            if (opts.Type == 0)
            {
                return await Login(opts.Auth0Domain, opts.Auth0ClientId, opts.Title, opts.Width, opts.Height, opts.Dialog, opts.Scope);
            }
            else if (opts.Type == 1)
            {
                return await Logout(opts.Auth0Domain, opts.Auth0ClientId, opts.Title, opts.Width, opts.Height, opts.Dialog);
            }
            // Any Type other than 0 or 1 yields -400, the same code Main uses for an invalid type.
            return -400;
        }
        
        private static async Task<int> Login(string sAuth0Domain, string sAuth0ClientId, string sTitle, int nWidth, int nHeight, bool bDialog, string sScope)
        {
            IBrowser browser;
            
            // Uses WebViewBrowserChromium when it reports being installed and falls back to
            // WebViewBrowser otherwise. Both get a factory that creates the sign-in window on
            // demand.
            if (WebViewBrowserChromium.IsWebViewIsInstalled())
            {
                browser = new WebViewBrowserChromium(() => new Form()
                {
                    Name = "WebAuthentication",
                    Text = sTitle,
                    Width = nWidth,
                    Height = nHeight,
                    StartPosition = FormStartPosition.CenterScreen,
                    Icon = Resource.favicon
                });
            }
            else
            {
                browser = new WebViewBrowser(() => new Form()
                {
                    Name = "WebAuthentication",
                    Text = sTitle,
                    Width = nWidth,
                    Height = nHeight,
                    StartPosition = FormStartPosition.CenterScreen,
                    Icon = Resource.favicon
                });
            }

            var client = new Auth0Client(new Auth0ClientOptions
            {
                Domain = sAuth0Domain,
                ClientId = sAuth0ClientId,
                Browser = browser,
                Scope = sScope
            });

            try
            {
                // Outcome codes: a UserCancel error gives -1, while any other error result, a
                // socket failure or an unexpected exception gives -2. Success gives 1.
                var result = await client.LoginAsync(null, default, bDialog);
                if (result.IsError) 
                {
                    if (result.Error == "UserCancel")
                    {
                        Console.WriteLine("User Cancel");
                        return -1;
                    }
                    Console.WriteLine(result.ErrorDescription);
                    return -2;
                }
                // On success the user name and then the access token go to standard output, one
                // per line. A missing identity name prints an empty line.
                Console.WriteLine(result.User.Identity?.Name);
                Console.WriteLine(result.AccessToken);
                // Program saves this token to the credential vault only when the returned code is
                // 1 and the token is not null.
                Program.g_sRefreshToken = result.RefreshToken;
                return 1;
            }
            catch (System.Net.Sockets.SocketException)
            {
                Console.WriteLine("Could not connect to TELNENO Connect");
                return -2;
            }
            catch (Exception e)
            {
                Console.WriteLine("Unkown error: " + e.Message);
                return -2;
            }
        }
        
        private static async Task<int> Logout(string sAuth0Domain, string sAuth0ClientId, string sTitle, int nWidth, int nHeight, bool bDialog)
        {
            IBrowser browser;
            
            if (WebViewBrowserChromium.IsWebViewIsInstalled())
            {
                browser = new WebViewBrowserChromium(() => new Form()
                {
                    Name = "WebAuthentication",
                    Text = sTitle,
                    Width = nWidth,
                    Height = nHeight,
                    StartPosition = FormStartPosition.CenterScreen,
                    Icon = Resource.favicon
                });
            }
            else
            {
                browser = new WebViewBrowser(() => new Form()
                {
                    Name = "WebAuthentication",
                    Text = sTitle,
                    Width = nWidth,
                    Height = nHeight,
                    StartPosition = FormStartPosition.CenterScreen,
                    Icon = Resource.favicon
                });
            }

            // Unlike Login, no Scope is set here.
            var client = new Auth0Client(new Auth0ClientOptions
            {
                Domain = sAuth0Domain,
                ClientId = sAuth0ClientId,
                Browser = browser
            });

            var result = await client.LogoutAsync(federated: false, null, default, dialog: bDialog);
            // Success maps to 1. Any other BrowserResultType becomes the negation of its enum
            // value, so each failure kind gets its own code.
            return result == BrowserResultType.Success ? 1 : (int)result * -1;
        }
        
        /// <summary>
        /// Resets visibility whenever it changes, so the host form stays hidden even when
        /// Application.Run tries to show it.
        /// </summary>
        private void FakeForm_VisibleChanged(object sender, EventArgs e)
        {
            Visible = false;
        }
        
        private void InitializeComponent()
        {
            SuspendLayout();
            ClientSize = new System.Drawing.Size(284, 261);
            Name = "FakeForm";
            ResumeLayout(false);
        }
        
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            
            base.Dispose(disposing);
        }
    }
}
