/*
 * Checks MRegistry and MMsiUtils against the real registry, writing under key names made unique by
 * a GUID and deleting them in finally blocks whether or not the asserts pass. MRegistry is tested
 * for reads and writes under LocalMachine and CurrentUser and for its fallback to the machine's
 * 32-bit view. MMsiUtils is tested for finding a product's version, folder and executable through
 * Uninstall entries matched by display name.
 */
using Microsoft.Win32;
using telneno;
using Xunit;

public class RegistryTests {

    [Fact]
    public void MRegistry_WritesAndReadsUnderLocalMachineAndCurrentUser() {
        // A fresh GUID keeps the key apart from other runs; DeleteSubKeyTree with false does not
        // throw if the key was never created.
        string sKey = @"Software\TelnenoTests\" + Guid.NewGuid().ToString("N");
        try {
            Assert.True(MRegistry.SetLocalMachineRegistryValue(sKey, "Machine", 42));
            Assert.True(MRegistry.SetCurrentUserRegistryValue(sKey, "User", "abc"));

            Assert.Equal(42, MRegistry.GetLocalMachineRegistryValue(sKey, "Machine"));
            Assert.Equal("abc", MRegistry.GetCurrentUserRegistryValue(sKey, "User"));
            Assert.True(MRegistry.IsCurrentUserKeyExist(sKey, "User", true));
            // With true the value must exist as well as the key; with false the existing key is
            // enough, so the missing value still gives true.
            Assert.False(MRegistry.IsLocalMachineKeyExist(sKey, "Missing", true));
            Assert.True(MRegistry.IsLocalMachineKeyExist(sKey, "Missing", false));
        } finally {
            Registry.LocalMachine.DeleteSubKeyTree(sKey, false);
            Registry.CurrentUser.DeleteSubKeyTree(sKey, false);
        }
    }

    [Fact]
    public void MRegistry_FallsBackToThe32BitViewUnderLocalMachine() {
        string sName = "TelnenoTests" + Guid.NewGuid().ToString("N");
        try {
            // The value is written only under SOFTWARE\Wow6432Node, so the reads below can succeed
            // only through the 32-bit fallback.
            MRegistry.SetLocalMachineRegistryValue(@"SOFTWARE\Wow6432Node\" + sName, "Value", "32-bit");

            // Asked under the current user, found in the machine's 32-bit view.
            Assert.Equal("32-bit", MRegistry.GetCurrentUserRegistryValue(@"Software\" + sName, "Value"));
            Assert.True(MRegistry.IsLocalMachineKeyExist(@"Software\" + sName, "Value", true));
            Assert.Equal("32-bit", Dev.Base.MRegistry.GetLocalMachineRegistryValue(@"Software\" + sName, "Value"));
            // A key that exists in neither view gives null.
            Assert.Null(MRegistry.GetLocalMachineRegistryValue(@"Software\" + sName + "Other", "Value"));
        } finally {
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node\" + sName, false);
        }
    }

    [Fact]
    public void MMsiUtils_FindsVersionAndPathInTheUninstallKeys() {
        const string UNINSTALL = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        string sId = "{" + Guid.NewGuid().ToString().ToUpperInvariant() + "}";
        string sProduct = "Telneno Test Product " + Guid.NewGuid().ToString("N");
        string sInstallDir = ProgramRunner.NewTempDir();
        string sUninstallerDir = ProgramRunner.NewTempDir();
        File.WriteAllText(Path.Combine(sInstallDir, "tool.exe"), "");
        File.WriteAllText(Path.Combine(sUninstallerDir, "uninstall.exe"), "");
        Directory.CreateDirectory(Path.Combine(sUninstallerDir, "bin"));
        File.WriteAllText(Path.Combine(sUninstallerDir, "bin", "helper.exe"), "");
        try {
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall").Dispose();
            // Two entries share the product text: this one has a version and an InstallLocation,
            // the next only an UninstallString, so each lookup can only succeed through the entry
            // it is meant to use.
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(UNINSTALL + sId)) {
                oKey.SetValue("DisplayName", sProduct + " Suite");
                oKey.SetValue("DisplayVersion", "1.2.3");
                oKey.SetValue("InstallLocation", sInstallDir);
            }
            using (RegistryKey oKey = Registry.LocalMachine.CreateSubKey(UNINSTALL + sId + "B")) {
                oKey.SetValue("DisplayName", sProduct + " Helper");
                oKey.SetValue("UninstallString", "\"" + Path.Combine(sUninstallerDir, "uninstall.exe") + "\"");
            }

            // Name matching ignores case and accepts part of the display name: the lower-cased
            // product text finds the "Suite" entry.
            Assert.Equal("1.2.3", MMsiUtils.GetMsiProductVersion(sProduct.ToLowerInvariant()));
            // With bExactName the bare product text matches no display name, and a miss gives ""
            // rather than null.
            Assert.Equal("", MMsiUtils.GetMsiProductVersion(sProduct, bExactName: true));
            Assert.Equal(sInstallDir, MMsiUtils.GetMsiInstallPath(sProduct + " Suite", "tool.exe", true));
            // The executable is found in the InstallLocation folder and returned as its full path.
            Assert.Equal(Path.Combine(sInstallDir, "tool.exe"), MMsiUtils.GetMsiInstallExe(sProduct, "tool.exe"));
            // Without InstallLocation, the uninstaller's folder and then its subfolders are searched.
            Assert.Equal(Path.Combine(sUninstallerDir, "bin"), MMsiUtils.GetMsiInstallPath(sProduct + " Helper", "helper.exe"));
            // An executable found in no candidate folder gives "".
            Assert.Equal("", MMsiUtils.GetMsiInstallExe(sProduct + " Suite", "missing.exe"));

            string sName = sProduct + " Suite";
            // After the call the ref name still equals the full display name it was given.
            Assert.Equal("1.2.3", MMsiUtils.GetVersionByRegistry(ref sName));
            Assert.Equal(sProduct + " Suite", sName);
        } finally {
            Registry.LocalMachine.DeleteSubKeyTree(UNINSTALL + sId, false);
            Registry.LocalMachine.DeleteSubKeyTree(UNINSTALL + sId + "B", false);
        }
    }
}
