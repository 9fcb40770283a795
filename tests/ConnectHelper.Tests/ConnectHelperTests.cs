/*
 * Runs ConnectHelper.exe against a local sign-in service and checks four things: its exit code,
 * its printed lines, how many browser sign-ins the service saw, and the refresh token left in the
 * password vault. Each test gets its own service and a vault file in a fresh temp folder. The same
 * vault path is set in the test process and passed to every child run, so SavedToken reads what
 * the program wrote. Tests run one at a time because the vault variable is process-wide.
 */
using Stubs.SignInService;
using Windows.Security.Credentials;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ConnectHelperTests : IDisposable {

    private const string EXE = "ConnectHelper.exe";

    private readonly SignInService m_oService = new SignInService(0, "Jane Doe");
    private readonly string m_sVault = Path.Combine(ProgramRunner.NewTempDir(), "vault.txt");

    public ConnectHelperTests() {
        // Setting the variable here, as well as passing it to each child run, makes the test
        // process's PasswordVault use the same file as the program.
        Environment.SetEnvironmentVariable("PASSWORD_VAULT_FILE", m_sVault);
    }

    public void Dispose() {
        m_oService.Dispose();
    }

    private (int ExitCode, string[] Lines) Run(string sArguments) {
        var oRun = ProgramRunner.Run(EXE, sArguments, cEnvironment: new Dictionary<string, string> { ["PASSWORD_VAULT_FILE"] = m_sVault });
        // Lines are split on '\n', empty entries are dropped, and each line is trimmed, so
        // Lines[0] is the first non-blank line of output whatever line endings the program uses.
        return (oRun.ExitCode, oRun.Output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray());
    }

    private string SavedToken() {
        try {
            // Any failure to read the entry gives null, so Assert.Null means the program removed
            // the token.
            return new PasswordVault().Retrieve("telneno-gc://connect", "session").Password;
        } catch (Exception) {
            return null;
        }
    }

    /// <summary>
    /// A browser sign-in is counted by the authorize requests the service recorded.
    /// </summary>
    private int BrowserLogins => m_oService.Requests.Count(s => s == "GET /authorize");

    [Fact]
    public void Login_WithoutSavedToken_SignsInThroughTheBrowserPrintsTheUserAndSavesTheRefreshToken() {
        // The leading 0 selects login; the tests below use 1 for logout.
        var oRun = Run("0 " + m_oService.Domain + " client-1");

        Assert.Equal(1, oRun.ExitCode);
        Assert.Equal("Jane Doe", oRun.Lines[0]);
        Assert.Matches("^[0-9a-f]{64}$", oRun.Lines[1]);
        Assert.Equal(1, BrowserLogins);
        Assert.NotNull(SavedToken());
    }

    [Fact]
    public void Login_WithSavedToken_RefreshesItWithoutTheBrowser() {
        Run("0 " + m_oService.Domain + " client-1");
        string sFirstToken = SavedToken();
        // Renaming the user shows that the second run asked the service rather than reusing
        // anything from the first.
        m_oService.UserName = "Jane Q. Doe";

        var oRun = Run("0 " + m_oService.Domain + " client-1");

        Assert.Equal(1, oRun.ExitCode);
        Assert.Equal("Jane Q. Doe", oRun.Lines[0]);
        Assert.Equal(1, BrowserLogins);
        Assert.NotEqual(sFirstToken, SavedToken());
    }

    [Fact]
    public void Login_ARefusedRefreshRemovesTheTokenAndSignsInAgainWhileAnUnreachableServiceKeepsItAndLogoutEnds() {
        Run("0 " + m_oService.Domain + " client-1");
        // After revocation, the saved refresh token is refused by the service.
        m_oService.RevokeAll();
        string sRevoked = SavedToken();

        var oRun = Run("0 " + m_oService.Domain + " client-1");

        Assert.Equal(1, oRun.ExitCode);
        Assert.Equal(2, BrowserLogins);
        Assert.NotEqual(sRevoked, SavedToken());

        string sSaved = SavedToken();
        string sDomain = m_oService.Domain;
        // Once the service is disposed, its domain is unreachable: the run ends with 2 and the
        // saved token stays untouched.
        m_oService.Dispose();
        Assert.Equal(2, Run("0 " + sDomain + " client-1").ExitCode);
        Assert.Equal(sSaved, SavedToken());

        // The unreachable logout page is the browser's HttpError (1), which Logout negates.
        Assert.Equal(ProgramRunner.ExitStatus(-1), Run("1 " + sDomain + " client-1").ExitCode);
        Assert.Null(SavedToken());
    }

    [Fact]
    public void Logout_RemovesTheSavedTokenAndSignsOutInTheBrowserAndAThrowingLogoutEndsThroughMain() {
        Run("0 " + m_oService.Domain + " client-1");

        Assert.Equal(1, Run("1 " + m_oService.Domain + " client-1").ExitCode);

        Assert.Null(SavedToken());
        Assert.Contains("GET /v2/logout", m_oService.Requests);

        // A logout that throws ends through Main's error handling.
        Assert.Equal(ProgramRunner.ExitStatus(-404), Run("1 \"bad host:1\" client-1").ExitCode);
    }

    [Fact]
    public void ArgumentsThatDoNotParseGiveMinus403AndAnUnknownTypeMinus400() {
        // A type that is not a number gives -403, and a numeric type with no meaning gives -400;
        // neither reaches the service.
        Assert.Equal(ProgramRunner.ExitStatus(-403), Run("login " + m_oService.Domain).ExitCode);
        var oRun = Run("5 " + m_oService.Domain + " client-1");
        Assert.Equal(ProgramRunner.ExitStatus(-400), oRun.ExitCode);
        Assert.Contains("Invalid Type!", oRun.Lines);
        Assert.Empty(m_oService.Requests);
    }
}
