/*
 * Finds an installed product's folder, version and uninstall command, first through Windows
 * Installer calls in msi.dll and then, when those give nothing, by scanning the machine's
 * Uninstall registry entries. Product names match either as substrings or exactly, depending on
 * bExactName. On the MSI side the name becomes a product code by enumerating every installed
 * product. The folder then comes from enumerating every component and keeping the first one that
 * the product owns, that is installed locally, and whose folder holds the wanted executable. The
 * registry fallback walks matching Uninstall subkeys lazily and reads InstallLocation,
 * UninstallString or DisplayVersion from them.
 */
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32;


namespace telneno;


[SupportedOSPlatform("windows")]
public class MMsiUtils {

    /// <summary>
    /// Integer states as returned by MsiGetComponentPath, which GetMsiInstallPath casts straight
    /// into this type; ADVERTISED and REMOVED share the value 1, so a cast 1 compares equal to both
    /// names.
    /// </summary>
    public enum INSTALLSTATE
    {
        INSTALLSTATE_NOTUSED = -7 ,  // component disabled
        INSTALLSTATE_BADCONFIG = -6 ,  // configuration data corrupt
        INSTALLSTATE_INCOMPLETE = -5 ,  // installation suspended or in progress
        INSTALLSTATE_SOURCEABSENT = -4 ,  // run from source, source is unavailable
        INSTALLSTATE_MOREDATA = -3 ,  // return buffer overflow
        INSTALLSTATE_INVALIDARG = -2 ,  // invalid function argument
        INSTALLSTATE_UNKNOWN = -1 ,  // unrecognized product or feature
        INSTALLSTATE_BROKEN = 0 ,  // broken
        INSTALLSTATE_ADVERTISED = 1 ,  // advertised feature
        INSTALLSTATE_REMOVED = 1 ,  // component being removed (action state, not settable)
        INSTALLSTATE_ABSENT = 2 ,  // uninstalled (or action state absent but clients remain)
        INSTALLSTATE_LOCAL = 3 ,  // installed on local drive
        INSTALLSTATE_SOURCE = 4 ,  // run from source, CD or net
        INSTALLSTATE_DEFAULT = 5  // use default, local or source
    }

    /// <summary>
    /// Win32 error codes that the msi.dll functions return.
    /// </summary>
    private enum MSI_ERROR : int {
        ERROR_SUCCESS = 0,
        ERROR_MORE_DATA = 234,
        ERROR_NO_MORE_ITEMS = 259,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_BAD_CONFIGURATION = 1610  // MSI database corrupt
    }
    /// <summary>
    /// Property names passed to MsiGetProductInfo to read a product's display name and its version
    /// text.
    /// </summary>
    const string PROPERTY_INSTALLED_PRODUCT_NAME = "InstalledProductName";
    const string PROPERTY_INSTALLED_PRODUCT_VERSIONSTRING = "VersionString";  //case sensitive!

    /// <summary>
    /// Room for a braced 38-character GUID plus the terminating null that the MSI enumeration
    /// functions write.
    /// </summary>
    const int GUID_LEN = 39;
    /// <summary>
    /// Fills the buffer with the product code at the given index; returns 0 while an entry exists
    /// and a nonzero code once the index passes the end, which is what ends the callers' loops.
    /// </summary>
    [DllImport("msi.dll", SetLastError = true)]
    static extern int MsiEnumProducts(int iProductIndex, StringBuilder lpProductBuf);

    /// <summary>
    /// Same index-driven pattern as MsiEnumProducts, but yields component codes.
    /// </summary>
    [DllImport("msi.dll", SetLastError = true)]
    static extern int MsiEnumComponents(int iComponentIndex, StringBuilder lpComponentBuf);

    /// <summary>
    /// len goes in as the buffer capacity and comes back as the value's length, so callers reset it
    /// before every call.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    static extern int MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref uint len);

    /// <summary>
    /// Writes the code of the product that owns the given component.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    static extern int MsiGetProductCode(string component, [Out] StringBuilder lpProductBuf);

    /// <summary>
    /// Returns an INSTALLSTATE value and writes the component's key path, usually a file, which is
    /// why callers take its directory.
    /// </summary>
    [DllImport("msi.dll", CharSet = CharSet.Unicode)]
    static extern int MsiGetComponentPath(string szProduct, string szComponent, [Out] StringBuilder lpPathBuf, ref uint pcchBuf);


    /// <summary>
    /// Returns the full path of sToolExecName inside the folder found by GetMsiInstallPath, e.g.
    /// folder C:\Tools\X and "x.exe" give C:\Tools\X\x.exe; empty string when no folder was found
    /// or it no longer exists.
    /// </summary>
    public static string GetMsiInstallExe(string sToolProductName, string sToolExecName, bool bExactName = false) {

        string sInstallPath = GetMsiInstallPath(sToolProductName, sToolExecName, bExactName);

        if (!string.IsNullOrWhiteSpace(sInstallPath) &&  Directory.Exists(sInstallPath)) {
            return Path.Combine(sInstallPath, sToolExecName);
        } else {
            return "";
        }

    }

    /// <summary>
    /// Turns the product name into an MSI product code, then returns the folder of the first
    /// locally installed component of that product that contains sExecName; with no matching
    /// product or component it falls back to FindInstallPathByDisplayName. Returns a folder, not
    /// the executable path.
    /// </summary>
    public static string GetMsiInstallPath(string sProductName, string sExecName, bool bExactName = false) {
        uint uiLength = 512;
        int uiInstalled = 0;
        var sbProduct = new StringBuilder(GUID_LEN); // Assuming GUID length is 38 characters
        var sbComponent = new StringBuilder(GUID_LEN); // Assuming GUID length is 38 characters
        var sbPath = new StringBuilder((int)uiLength);
        string sInstallPath = string.Empty;
        string sProductCode;

        // An empty code means no MSI product matched; the component scan is then skipped and only
        // the registry fallback runs.
        sProductCode = GetProductCode(sProductName, bExactName);

        if (!string.IsNullOrEmpty(sProductCode)) {
            // Enumerate installed components
            uiInstalled = 0;
            // Walks every component registered on the machine, not only this product's; here
            // sbProduct receives the component code at each index, and sbComponent below receives
            // the owning product's code.
            while (MsiEnumComponents(uiInstalled, sbProduct) == 0) {
                // Reset length
                uiLength = 512;

                if (MsiGetProductCode(sbProduct.ToString(), sbComponent) == 0) {
                    if (sbComponent.ToString().Contains(sProductCode)) {
                        // The call takes product then component, so the product code held in
                        // sbComponent goes first.
                        INSTALLSTATE result = (INSTALLSTATE)MsiGetComponentPath(sbComponent.ToString(), sbProduct.ToString(), sbPath, ref uiLength);

                        // Only locally installed components count; advertised, run-from-source or
                        // broken ones are passed over.
                        if (result == INSTALLSTATE.INSTALLSTATE_LOCAL) {
                            sInstallPath = Path.GetDirectoryName(sbPath.ToString());
                            // GetDirectoryName yields null for a root path; sInstallPath then
                            // stays null, the loop goes on, and the check after the loop treats
                            // null like empty.
                            if (sInstallPath != null) {
                                // A product's components may sit in several folders, so the first
                                // that holds the executable wins and any other is cleared to keep
                                // a wrong folder from being returned.
                                if (File.Exists(Path.Combine(sInstallPath, sExecName))) {
                                    break;
                                } else {
                                    sInstallPath = string.Empty;
                                }
                            }
                        }
                    }
                }

                uiInstalled += 1;
            }

        }

        // Also reached when the product was found but none of its component folders held the
        // executable.
        if (string.IsNullOrWhiteSpace(sInstallPath) == true) {
            return FindInstallPathByDisplayName(sProductName, sExecName, bExactName);
        }

        return sInstallPath;

    }

    /// <summary>
    /// Returns the MSI VersionString of the first product whose name matches; when no product
    /// matches or the property can't be read, it returns the DisplayVersion of the first matching
    /// Uninstall key, and an empty string if neither gives a value.
    /// </summary>
    public static string GetMsiProductVersion(string sProductName, bool bExactName = false) {

        string sProductCode = GetProductCode(sProductName, bExactName);
        string sVersion = string.Empty;
        if (!string.IsNullOrEmpty(sProductCode)) {
            uint ui32ValueSize = 512;
            var version = new StringBuilder((int)ui32ValueSize);

            // A zero return ends the method at once, even if the stored version text is empty.
            if (MsiGetProductInfo(sProductCode, PROPERTY_INSTALLED_PRODUCT_VERSIONSTRING, version, ref ui32ValueSize) == 0) {
                return version.ToString();
            }
        }

        if (string.IsNullOrWhiteSpace(sVersion) == true) {

            // A key whose value read throws is skipped rather than ending the search.
            foreach (var key in GetRegKeyByDisplayName(sProductName, bExactName)) {
                try {
                    object? version = key.GetValue("DisplayVersion");
                    if (version != null) {
                        sVersion = version.ToString();
                        break;
                    }
                } catch { }
            }
        }

        return sVersion;

    }

    /// <summary>
    /// Returns the UninstallString of the first matching Uninstall key, or null, not an empty
    /// string, when no key matches or none holds the value.
    /// </summary>
    public static string GetMsiUninstallString(string sProductName, bool bExactName = false) {

        string sUninstallString = null;

        foreach (var key in GetRegKeyByDisplayName(sProductName, bExactName)) {
            try {
                object? value = key.GetValue("UninstallString");

                if (value != null) {
                    sUninstallString = value.ToString();
                    break;
                }
            } catch { }
        }

        return sUninstallString;

    }

    /// <summary>
    /// Enumerates installed MSI products in index order and returns the code of the first whose
    /// InstalledProductName matches, or an empty string. Substring matching uses string.Contains,
    /// which is case-sensitive, unlike IsTargetedRegKey: "Studio" matches "My Studio Tools" here
    /// but not "my studio tools".
    /// </summary>
    private static string GetProductCode(string sProductName, bool bExactName) {
        uint uiValueSize = 512;
        int i = 0;

        var sbGuid = new StringBuilder(GUID_LEN); // Assuming GUID length is 38 characters
        bool bFound = false;
        while (MsiEnumProducts(i, sbGuid) == 0) {
            // The size is reset each round because MsiGetProductInfo overwrites it with the
            // previous value's length.
            uiValueSize = 512;
            var sbProductName = new StringBuilder((int)uiValueSize);
            // Products whose name cannot be read are skipped.
            if (MsiGetProductInfo(sbGuid.ToString(), PROPERTY_INSTALLED_PRODUCT_NAME, sbProductName, ref uiValueSize) == 0) {

                // && binds tighter than ||, so this reads as (substring mode and contained) or
                // (exact mode and equal).
                if (bExactName == false && sbProductName.ToString().Contains(sProductName) ||
                    bExactName == true && sbProductName.ToString() == sProductName) {
                    bFound = true;
                    break;
                }

            }
            i++;
        }

        // sbGuid still holds the matched code because the loop breaks before the next enumeration
        // call can overwrite it.
        if (bFound) {
            return sbGuid.ToString();
        }

        return string.Empty; ;

    }

    /// <summary>
    /// Searches matching Uninstall keys in order and returns the first folder holding a file that
    /// matches sToolExecName; the name serves as a search pattern, so wildcards apply.
    /// </summary>
    private static string FindInstallPathByDisplayName(string sToolProductName, string sToolExecName, bool bExactName) {
        foreach (var key in GetRegKeyByDisplayName(sToolProductName, bExactName)) {
            try {
                // case 1: there is a key called "InstallLocation"

                object? installLocation = key.GetValue("InstallLocation");

                // When InstallLocation exists it alone decides: if it fails, the continue skips
                // this key's UninstallString and moves to the next key.
                if (installLocation != null) {

                    string sDirTmp = installLocation.ToString();

                    // MoveNext on the lazy enumeration tells whether at least one file matches
                    // without listing the whole folder.
                    if (Directory.Exists(sDirTmp) && Directory.EnumerateFiles(sDirTmp, sToolExecName).GetEnumerator().MoveNext()) {
                        return sDirTmp;
                    }

                    continue;
                }

                // case 2: try to use key called "UninstallString"

                object? uninstallString = key.GetValue("UninstallString");

                if (uninstallString != null) {


                    // Quotes are stripped so that a quoted bare path works; a value that also
                    // carries arguments fails File.Exists, and the key yields nothing.
                    string sFullName = uninstallString.ToString().Replace("\"", "");

                    if (File.Exists(sFullName)) {

                        string? sDirName = new FileInfo(sFullName).Directory.FullName;

                        if (Directory.Exists(sDirName)) {

                            // test root-dir

                            if (Directory.EnumerateFiles(sDirName, sToolExecName).GetEnumerator().MoveNext()) {
                                return sDirName;
                            }

                            // test sub-dirs

                            foreach (string? sSubDirTmp in Directory.GetDirectories(sDirName)) {
                                // Only immediate subfolders are searched, one level deep, and the
                                // first in GetDirectories order wins.
                                if (Directory.EnumerateFiles(sSubDirTmp, sToolExecName).GetEnumerator().MoveNext()) {
                                    return sSubDirTmp;
                                }
                            }

                        }

                    }

                }

            } catch { }
        }
        // Reached when no key produced a folder; an exception inside the loop only drops the key
        // that raised it.
        return string.Empty;
    }

    /// <summary>
    /// Yields matching subkeys from the native uninstall list, then from the 32-bit list on 64-bit
    /// Windows; results are produced lazily, so callers that break early skip the rest. Each key is
    /// closed once the caller moves past it.
    /// </summary>
    private static IEnumerable<RegistryKey> GetRegKeyByDisplayName(string sProductName, bool bExactName) {

        using RegistryKey parentKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");

        // Names are read once up front; each is then opened by name, and the using closes a
        // non-matching key as soon as its iteration ends.
        string[] asNameList = parentKey.GetSubKeyNames();
        int nIndex;

        for (nIndex = 0; nIndex < asNameList.Length; nIndex++) {

            using RegistryKey subKey = parentKey.OpenSubKey(asNameList[nIndex]);

            if (IsTargetedRegKey(subKey, sProductName, bExactName)) {
                yield return subKey;
            }
        }

        if (Environment.Is64BitOperatingSystem) {
            using RegistryKey wowParentKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");

            asNameList = wowParentKey.GetSubKeyNames();

            for (nIndex = 0; nIndex < asNameList.Length; nIndex++) {

                using RegistryKey subKey = wowParentKey.OpenSubKey(asNameList[nIndex]);

                if (IsTargetedRegKey(subKey, sProductName, bExactName)) {
                    yield return subKey;
                }
            }
        }

    }

    /// <summary>
    /// Searches the native Uninstall list and then, on 64-bit Windows, the Wow6432Node list,
    /// stopping at the first key whose DisplayName matches. It replaces the caller's sProductName
    /// with that full DisplayName and returns the key's DisplayVersion. Example: "tool" with
    /// bExactName false can match "Tool Suite", and sProductName becomes "Tool Suite". With no
    /// match it returns null and leaves the name unchanged; a match without DisplayVersion also
    /// returns null but still updates the name.
    /// </summary>
    public static string GetVersionByRegistry(ref string sProductName, bool bExactName = false) {

        using RegistryKey pUninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");


        string[] asSubKeyName = pUninstallKey.GetSubKeyNames();
        for (int i = 0; i < asSubKeyName.Length; i++) {
            using RegistryKey pTestKey = pUninstallKey.OpenSubKey(asSubKeyName[i]);

            if (IsTargetedRegKey(pTestKey, sProductName, bExactName)) {
                sProductName = GetRegistryValue(pTestKey, "DisplayName");
                return GetRegistryValue(pTestKey, "DisplayVersion");
            }
        }

        if (Environment.Is64BitOperatingSystem) {
            using RegistryKey pWowUninstallKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall");

            asSubKeyName = pWowUninstallKey.GetSubKeyNames();
            for (int i = 0; i < asSubKeyName.Length; i++) {
                using RegistryKey pTestKey = pWowUninstallKey.OpenSubKey(asSubKeyName[i]);

                if (IsTargetedRegKey(pTestKey, sProductName, bExactName)) {
                    sProductName = GetRegistryValue(pTestKey, "DisplayName");
                    return GetRegistryValue(pTestKey, "DisplayVersion");
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Tests a key's DisplayName: substring mode compares ordinally ignoring case, exact mode uses
    /// case-sensitive ==. A missing DisplayName or any exception gives false, so unreadable keys
    /// are just skipped.
    /// </summary>
    private static bool IsTargetedRegKey(RegistryKey oSubKey, string sProductName, bool bExactName) {
        try {
            string sDisplayName = GetRegistryValue(oSubKey, "DisplayName");
            if (sDisplayName != null) {
                if (bExactName == false && sDisplayName.IndexOf(sProductName, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    bExactName == true && sDisplayName == sProductName) {
                    return true;
                }
            }
        } catch { }
        return false;
    }

    /// <summary>
    /// Returns the value as text through ToString, so DWORD values come back as decimal text; null
    /// when the value is absent or reading it fails.
    /// </summary>
    private static string GetRegistryValue(RegistryKey oSubKey, string sName) {
        try {
            object? oValue = oSubKey.GetValue(sName);
            if (oValue != null) {
                return oValue.ToString();
            }
        } catch { }
        return null;


    }
}
