/*
 * Parses the arguments, opens a SessionManager and runs a login or logout, returning the outcome
 * as the process exit code. Login first tries to renew a refresh token kept in the Windows
 * credential vault. It shows the FakeForm browser flow only when there is no stored token or the
 * token has expired. Logout deletes the stored token, then runs the browser flow, which hands its
 * results back through the static fields.
 */
using System;
using System.Windows.Forms;
using CommandLine;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace telneno.ConnectHelper
{
    static class Program
    {
        private const int ATTACH_PARENT_PROCESS = -1;
        public static string[] aArgs;
        public static int nResults;
        public static string g_sRefreshToken;
        public static Exception g_oFlowException;
        private static CommandLineOptions m_oOps;
        
        [DllImport("kernel32.dll")]
        private static extern bool AttachConsole(int dwProcessId);
        
        [STAThread]
        private static int Main(string[] args)
        {
            aArgs = args;
            // Valid arguments give 1 and store the options in m_oOps. Parse errors give -403,
            // which Main returns as the exit code.
            var parserResult = Parser.Default.ParseArguments<CommandLineOptions>(args)
                .MapResult(
                    oOpts => {
                        m_oOps = oOpts;
                        return Task.FromResult(1);
                    },
                    cErrs => Task.FromResult(-403)).Result;

            if (parserResult != 1)
                return parserResult;

            try
            {
                using var oSessionManager = new SessionManager(m_oOps.Auth0Domain, m_oOps.Auth0ClientId, m_oOps.Scope);
                switch (m_oOps.Type)
                {
                    case 0:
                        return Login(oSessionManager, m_oOps);
                    case 1:
                        return Logout(oSessionManager, m_oOps).Result;
                    default:
                        Console.WriteLine("Invalid Type!");
                        return -400;
                }
            }
            catch (HttpRequestException)
            {
                Console.WriteLine("Internet connection is required");
                return -401;
            }
            catch (Exception e)
            {
                // Exceptions that arrive through a blocking .Result come wrapped. The network case
                // is therefore also recognised by its inner exception and mapped to the same -401.
                if (e.InnerException is HttpRequestException)
                {
                    Console.WriteLine("Internet connection is required", "ConnectHelper", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return -401;
                }
                Console.WriteLine(e.Message);
                return -404;
            }
        }

        static int Login(SessionManager oSessionManager, CommandLineOptions oOpts)
        {
            if (oSessionManager.TryGetSavedSession(out string sSavedToken))
            {
                // A successful renewal returns 1. A result that is neither successful nor expired
                // includes network failures and other errors. It returns 2, keeps the saved token
                // in g_sRefreshToken and shows no window. Only an expired (403) token falls
                // through to the interactive login.
                var (bResult, bExpired) = oSessionManager.TryLoginFromSavedSession(sSavedToken).Result;
                if (bResult)
                {
                    g_sRefreshToken = sSavedToken;
                    return 1;
                }
                if (!bExpired)
                {
                    g_sRefreshToken = sSavedToken;
                    return 2;
                }
            }

            int nResults = LaunchForm(oOpts);

            if (nResults == 1 && g_sRefreshToken != null)
            {
                oSessionManager.SaveSession(g_sRefreshToken);
            }
            
            return nResults;
        }
        
        static Task<int> Logout(SessionManager oSessionManager, CommandLineOptions oOpts)
        {
            oSessionManager.DeleteSavedSession();
            return Task.FromResult(LaunchForm(oOpts));
        }
        
        private static int LaunchForm(CommandLineOptions oOpts)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Attaches to the parent process's console so the flow's Console output reaches the
            // shell that started this program.
            AttachConsole(ATTACH_PARENT_PROCESS);
            Application.Run(new FakeForm(oOpts));
            // A flow that threw is thrown again here, so Main's error handling applies to it.
            if (g_oFlowException != null)
                throw g_oFlowException;
            return nResults;
        }
    }
}
