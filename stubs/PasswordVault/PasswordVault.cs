// STAND-IN for the Windows credential vault (Windows.Security.Credentials), which exists only on
// Windows. Credentials are kept in the file named by PASSWORD_VAULT_FILE (default
// ~/.local/share/PasswordVault.txt), one per line: resource, user name and password, each in
// Base64, separated by tabs.
using System.Text;

namespace Windows.Security.Credentials;

public sealed class PasswordCredential {
    public PasswordCredential(string resource, string userName, string password) {
        Resource = resource;
        UserName = userName;
        Password = password;
    }

    public string Resource { get; }
    public string UserName { get; }
    public string Password { get; }
}

public sealed class PasswordVault {

    private static string FilePath {
        get {
            string sPath = Environment.GetEnvironmentVariable("PASSWORD_VAULT_FILE");
            return string.IsNullOrEmpty(sPath) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "PasswordVault.txt") : sPath;
        }
    }

    /// <summary>Replaces the credential of the same resource and user, if any.</summary>
    public void Add(PasswordCredential credential) {
        List<PasswordCredential> cCredentials = Read().Where(o => !Same(o, credential.Resource, credential.UserName)).ToList();
        cCredentials.Add(credential);
        Write(cCredentials);
    }

    /// <summary>Throws when the vault holds no such credential.</summary>
    public PasswordCredential Retrieve(string resource, string userName) {
        return Read().FirstOrDefault(o => Same(o, resource, userName)) ?? throw new Exception("Element not found.");
    }

    public void Remove(PasswordCredential credential) {
        Write(Read().Where(o => !Same(o, credential.Resource, credential.UserName)).ToList());
    }

    private static bool Same(PasswordCredential oCredential, string sResource, string sUserName) {
        return oCredential.Resource == sResource && oCredential.UserName == sUserName;
    }

    private static List<PasswordCredential> Read() {
        if (!File.Exists(FilePath)) { return new List<PasswordCredential>(); }
        return File.ReadAllLines(FilePath).Select(s => s.Split('\t')).Where(a => a.Length == 3)
            .Select(a => new PasswordCredential(Decode(a[0]), Decode(a[1]), Decode(a[2]))).ToList();
    }

    private static void Write(List<PasswordCredential> cCredentials) {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
        File.WriteAllLines(FilePath, cCredentials.Select(o => Encode(o.Resource) + "\t" + Encode(o.UserName) + "\t" + Encode(o.Password)));
    }

    private static string Encode(string sValue) => Convert.ToBase64String(Encoding.UTF8.GetBytes(sValue ?? ""));
    private static string Decode(string sValue) => Encoding.UTF8.GetString(Convert.FromBase64String(sValue));
}
