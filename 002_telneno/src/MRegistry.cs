/*
 * Reads, tests and writes registry values, retrying a missing Software path under its Wow6432Node
 * counterpart in HKEY_LOCAL_MACHINE, and turns account names into SIDs. Its main search starts
 * from one product name and grows a shared list of lowercase tokens. Each pass scans an
 * installer-related area of the registry; wherever a ProductName, DisplayName or key name contains
 * a token already in the list, the pass adds that key's GUID forms and codes as new tokens and
 * records the key path in a second list. Later passes also match tokens found by earlier ones, so
 * the order of the passes shapes the result.
 */
using System.Runtime.Versioning;
using Microsoft.Win32;
using System.Security.Principal;
using System.Text.RegularExpressions;

namespace telneno;

[SupportedOSPlatform("windows")]
public static class MRegistry {
    /// <summary>
    /// Pattern and replacement for the Wow6432Node fallback; the pattern goes to Regex.Replace, so
    /// it is read as a regular expression.
    /// </summary>
    const string SOFTWAREKEY = "Software";
    const string WOW6432NODEKEY = @"SOFTWARE\Wow6432Node";

    const string ROOT_INSTALLER_FOLDERS = @"";

    /// <summary>
    /// Paths under HKEY_LOCAL_MACHINE that the search passes scan.
    /// </summary>
    const string USERDATA_INSTALLER = @"Software\Microsoft\Windows\CurrentVersion\Installer\UserData";

    const string FOLDERS_INSTALLER = @"Software\Microsoft\Windows\CurrentVersion\Installer\Folders";
    const string CLASSES_INSTALLER_PRODUCTS = @"Software\Classes\Installer\Products";

    const string CLASSES_INSTALLER_FEATURE = @"Software\Classes\Installer\Feature";

    const string UNINSTALL = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";
    const string WOW6432UNINSTALL = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall";

    public static object GetCurrentUserRegistryValue(string sRegKey, string sRegValue) {
        return GetRegistryValue(Registry.CurrentUser, sRegKey, sRegValue);
    }

    public static object GetLocalMachineRegistryValue(string sRegKey, string sRegValue) {
        return GetRegistryValue(Registry.LocalMachine, sRegKey, sRegValue);
    }

    public static object GetClassesRootRegistryValue(string sRegKey, string sRegValue) {
        return GetRegistryValue(Registry.ClassesRoot, sRegKey, sRegValue);
    }

    public static bool IsLocalMachineKeyExist(string sRegKey, string sRegValue, bool bCheckValue) {
        return IsRegKeyExist(Registry.LocalMachine, sRegKey, sRegValue, bCheckValue);
    }

    public static bool IsCurrentUserKeyExist(string sRegKey, string sRegValue, bool bCheckValue) {
        return IsRegKeyExist(Registry.CurrentUser, sRegKey, sRegValue, bCheckValue);
    }

    /// <summary>
    /// Reads sValue from sRegKey under oBaseKey. If the key or value is missing, it rewrites every
    /// case-insensitive "Software" in the path to SOFTWARE\Wow6432Node and retries, always under
    /// HKEY_LOCAL_MACHINE whatever hive was passed; e.g. Software\Vendor\App becomes
    /// SOFTWARE\Wow6432Node\Vendor\App. Returns null when both attempts find nothing.
    /// </summary>
    public static object GetRegistryValue(RegistryKey oBaseKey, string sRegKey, string sValue) {
        object result = null;

        using (RegistryKey subKey = oBaseKey.OpenSubKey(sRegKey)) {
            if (subKey is not null) { result = subKey.GetValue(sValue); }
        }

        if (result == null) {
            sRegKey = Regex.Replace(sRegKey, SOFTWAREKEY, WOW6432NODEKEY, RegexOptions.IgnoreCase);
            using (RegistryKey subKey = Registry.LocalMachine.OpenSubKey(sRegKey)) {
                if (subKey is not null) { result = subKey.GetValue(sValue); }
            }
        }

        return result;
    }

    /// <summary>
    /// Same two-step lookup as GetRegistryValue; with bCheckValue false only the key must exist,
    /// with true the named value must be present too.
    /// </summary>
    public static bool IsRegKeyExist(RegistryKey oBaseKey, string sRegKey, string sRegValue, bool bCheckValue) {

        // The parameter is reused to hold the opened subkey.
        oBaseKey = oBaseKey.OpenSubKey(sRegKey);
        if (oBaseKey == null) {
            sRegKey = Regex.Replace(sRegKey, SOFTWAREKEY, WOW6432NODEKEY, RegexOptions.IgnoreCase);

            oBaseKey = Registry.LocalMachine.OpenSubKey(sRegKey);
        }

        if (oBaseKey != null) {
            if (bCheckValue) {
                if (oBaseKey.GetValue(sRegValue) != null) {
                    return true;
                }
            } else {
                return true;
            }
        }

        return false;
    }

    public static bool SetLocalMachineRegistryValue(string sRegKey, string sRegValue, object oValue) {
        return SetRegistryValue(Registry.LocalMachine, sRegKey, sRegValue, oValue);
    }


    public static bool SetCurrentUserRegistryValue(string sRegKey, string sRegValue, object oValue) {
        return SetRegistryValue(Registry.CurrentUser, sRegKey, sRegValue, oValue);
    }

    /// <summary>
    /// CreateSubKey opens the key for writing and creates any missing parts of the path; SetValue
    /// picks the registry type from the object's runtime type. Returns true once written;
    /// exceptions such as a denied write are not caught and reach the caller.
    /// </summary>
    public static bool SetRegistryValue(RegistryKey oBaseKey, string sRegKey, string sRegValue, object oValue) {
        bool bResult = false;
        using (RegistryKey subKey = oBaseKey.CreateSubKey(sRegKey)) {
            if (subKey != null) {
                subKey.SetValue(sRegValue, oValue);
                bResult = true; ;
            }
        }

        return bResult;
    }

    /// <summary>
    /// Seeds the token list with sName and runs every search pass in turn, returning all tokens
    /// gathered, the seed included; the list of matched key paths is dropped. For example, a name
    /// matching an HKCR product entry adds that entry's key name, the same name without braces, and
    /// its PackageCode, which later passes then also search for.
    /// </summary>
    public static string[] GetRegistrySoftwareNameAndGuid(string sName) {

        List<string> cNames = new List<string>();
        List<string> cRegistry = new List<string>();

        TryAdd(sName, ref cNames);

        SearchClassesRoot(ref cNames, ref cRegistry);

        SearchClasses(CLASSES_INSTALLER_PRODUCTS, ref cNames, ref cRegistry);

        SearchSearchSubKeyWithType(USERDATA_INSTALLER, ref cNames, ref cRegistry);

        SearchSubKey(CLASSES_INSTALLER_FEATURE, ref cNames, ref cRegistry);

        SearchKey(FOLDERS_INSTALLER, ref cNames, ref cRegistry);

        SearchKey(ROOT_INSTALLER_FOLDERS, ref cNames, ref cRegistry);

        SearchSubKey(UNINSTALL, ref cNames, ref cRegistry);
        SearchSubKey(WOW6432UNINSTALL, ref cNames, ref cRegistry);

        return cNames.ToArray();

    }

    /// <summary>
    /// Runs the installer-area passes on a token list the caller supplies; found tokens are
    /// appended to cNames itself and matched key paths to cResult. Seeds put straight into cNames
    /// skip TryAdd's lowercasing, but matching ignores case anyway.
    /// </summary>
    public static void GetInstalledSoftware(List<string> cNames, ref List<string> cResult) {
        SearchClassesRoot(ref cNames, ref cResult);

        SearchClasses(CLASSES_INSTALLER_PRODUCTS, ref cNames, ref cResult);

        SearchSearchSubKeyWithType(USERDATA_INSTALLER, ref cNames, ref cResult);

        SearchSubKey(CLASSES_INSTALLER_FEATURE, ref cNames, ref cResult);

        SearchKey(FOLDERS_INSTALLER, ref cNames, ref cResult);

        SearchKey(ROOT_INSTALLER_FOLDERS, ref cNames, ref cResult);
    }

    /// <summary>
    /// Runs only the two Uninstall passes, which match DisplayName, with the same list behaviour.
    /// </summary>
    public static void GetUninstalledSoftware(List<string> cNames, ref List<string> cResult) {
        SearchSubKey(UNINSTALL, ref cNames, ref cResult);
        SearchSubKey(WOW6432UNINSTALL, ref cNames, ref cResult);
    }

    /// <summary>
    /// Ignores null or blank values, stores the rest in lowercase, and skips any already present,
    /// so repeated matches of one key add nothing twice.
    /// </summary>
    private static void TryAdd(string sValue, ref List<string> cCol) {
        if (!string.IsNullOrWhiteSpace(sValue)) {
            sValue = sValue.ToLowerInvariant();
            if (!cCol.Contains(sValue)) {
                cCol.Add(sValue);
            }
        }
    }

    /// <summary>
    /// Scans every key directly under HKEY_CLASSES_ROOT, and a key matches when its ProductName
    /// contains any current token, ignoring case. A match adds the key name with and without
    /// braces, its PackageCode and a token taken from ProductIcon, and records the key's full path.
    /// </summary>
    private static void SearchClassesRoot(ref List<string> cNames, ref List<string> cRegistry) {

        foreach (string sSubKeyName in Registry.ClassesRoot.GetSubKeyNames()) {

            using (var subkey = Registry.ClassesRoot.OpenSubKey(sSubKeyName)) {

                string sValue = (string)subkey.GetValue("ProductName") ?? "";

                if (string.IsNullOrWhiteSpace(sValue) == false) {


                    // The list is copied because TryAdd may add to cNames inside this loop, and
                    // changing a List while foreach walks it throws; new tokens are tried only
                    // from the next key on.
                    foreach (string sName in cNames.ToArray()) {
                        // LastIndexOf >= 0 is a plain containment test.
                        if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0) {
                            TryAdd(sSubKeyName, ref cNames);
                            TryAdd(sSubKeyName.Replace("{", "").Replace("}", ""), ref cNames);


                            TryAdd((string)subkey.GetValue("PackageCode") ?? "", ref cNames);

                            string sIcon = (string)subkey.GetValue("ProductIcon") ?? "";
                            // The token runs from the first opening brace up to but not including
                            // the first closing one, so a value containing {ABC} yields "{abc"
                            // after lowercasing.
                            int nLeft = sIcon.IndexOf("{");
                            int nRight = sIcon.IndexOf("}");
                            if (nLeft >= 0 && nRight >= 0) {
                                TryAdd(sIcon.Substring(nLeft, nRight - nLeft), ref cNames);
                            };

                            // subkey.Name is the full path, hive name included, which is what the
                            // registry list collects.
                            TryAdd(subkey.Name, ref cRegistry);
                        }
                    }
                }
            }
        }

    }

    /// <summary>
    /// Same matching as SearchClassesRoot, without the icon token, over the subkeys of an
    /// HKEY_LOCAL_MACHINE path; a missing path is skipped.
    /// </summary>
    private static void SearchClasses(string sLocation, ref List<string> cNames, ref List<string> cRegistry) {

        using (var parentKey = Registry.LocalMachine.OpenSubKey(sLocation)) {
            if (parentKey != null) {
                foreach (string sSubKeyName in parentKey.GetSubKeyNames()) {

                    using (var subkey = parentKey.OpenSubKey(sSubKeyName)) {

                        string sValue = (string)subkey.GetValue("ProductName") ?? "";

                        if (string.IsNullOrWhiteSpace(sValue) == false) {


                            foreach (string sName in cNames.ToArray()) {
                                if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0) {
                                    TryAdd(sSubKeyName, ref cNames);
                                    TryAdd(sSubKeyName.Replace("{", "").Replace("}", ""), ref cNames);

                                    TryAdd((string)subkey.GetValue("PackageCode") ?? "", ref cNames);

                                    TryAdd(subkey.Name, ref cRegistry);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Matches on DisplayName, the name Uninstall entries carry, and adds only the subkey name
    /// forms, no codes.
    /// </summary>
    private static void SearchSubKey(string sLocation, ref List<string> cNames, ref List<string> cRegistry) {

        using (var parentKey = Registry.LocalMachine.OpenSubKey(sLocation)) {
            if (parentKey != null) {
                foreach (string sSubKeyName in parentKey.GetSubKeyNames()) {

                    using (var subkey = parentKey.OpenSubKey(sSubKeyName)) {

                        string sValue = (string)subkey.GetValue("DisplayName") ?? "";

                        if (string.IsNullOrWhiteSpace(sValue) == false) {


                            foreach (string sName in cNames.ToArray()) {
                                if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0) {
                                    TryAdd(sSubKeyName, ref cNames);
                                    TryAdd(sSubKeyName.Replace("{", "").Replace("}", ""), ref cNames);
                                    TryAdd(subkey.Name, ref cRegistry);
                                }
                            }
                        }
                    }
                }
            }


        }

    }

    /// <summary>
    /// Walks three levels below UserData: each child, each of its children, and theirs in turn. The
    /// DisplayName tested belongs to the second-level key; the third level only decides whether the
    /// test runs, once per child, and TryAdd absorbs the repeats this causes.
    /// </summary>
    private static void SearchSearchSubKeyWithType(string sLocation, ref List<string> cNames, ref List<string> cRegistry) {

        using (var parentKey = Registry.LocalMachine.OpenSubKey(sLocation)) {
            if (parentKey != null) {
                foreach (string sSubKeyName in parentKey.GetSubKeyNames()) {

                    using (var subkey = parentKey.OpenSubKey(sSubKeyName)) {

                        if (subkey != null) {

                            foreach (var compoSubkeyName in subkey.GetSubKeyNames()) {
                                using (var compo = subkey.OpenSubKey(compoSubkeyName)) {

                                    if (compo != null) {

                                        foreach (var productSubkeyName in compo.GetSubKeyNames()) {
                                            using (var product = compo.OpenSubKey(productSubkeyName)) {

                                                if (product != null) {

                                                    string sValue = (string)compo.GetValue("DisplayName") ?? "";

                                                    if (string.IsNullOrWhiteSpace(sValue) == false) {


                                                        foreach (string sName in cNames.ToArray()) {
                                                            if (sValue.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0) {
                                                                TryAdd(compoSubkeyName, ref cNames);
                                                                TryAdd(compoSubkeyName.Replace("{", "").Replace("}", ""), ref cNames);
                                                                TryAdd(compo.Name, ref cRegistry);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }


        }

    }

    /// <summary>
    /// Matches tokens against the subkey names themselves and records only the bare name, not a
    /// full path, in cRegistry; nothing is added to cNames, so this pass never widens the search.
    /// </summary>
    private static void SearchKey(string sLocation, ref List<string> cNames, ref List<string> cRegistry) {

        using (var parentKey = Registry.LocalMachine.OpenSubKey(sLocation)) {
            if (parentKey != null) {
                foreach (string sSubKeyName in parentKey.GetSubKeyNames()) {

                    if (string.IsNullOrWhiteSpace(sSubKeyName) == false) {
                        foreach (string sName in cNames.ToArray()) {
                            if (sSubKeyName.LastIndexOf(sName, StringComparison.OrdinalIgnoreCase) >= 0) {
                                TryAdd(sSubKeyName, ref cRegistry);
                            }
                        }
                    }
                }
            }
        }
    }



    public static string GetUserSId(string sAccount) {

        return ((SecurityIdentifier)new NTAccount(sAccount).Translate(typeof(SecurityIdentifier))).ToString();
    }


}
