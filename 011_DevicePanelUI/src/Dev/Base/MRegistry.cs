/*
 * Reads one registry value from the current-user or local-machine hive, returning null when
 * nothing is found; both public methods share a lookup that retries under Wow6432Node.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Dev.Base
{
    public static class MRegistry
    {
        const string SOFTWAREKEY = "Software";
        const string WOW6432NODEKEY = @"SOFTWARE\Wow6432Node";

        public static Object GetCurrentUserRegistryValue(string sRegKey, string sRegValue)
        {
            RegistryKey oKey = Registry.CurrentUser;
            Object oData = MRegistry.GetRegistryValue(oKey, sRegKey, sRegValue);
            oKey.Close();
            return oData;
        }

        public static Object GetLocalMachineRegistryValue(string sRegKey, string sRegValue) {
            RegistryKey oKey = Registry.LocalMachine;
            Object oData = MRegistry.GetRegistryValue(oKey, sRegKey, sRegValue);
            oKey.Close();
            return oData;
        }

        private static Object GetRegistryValue(RegistryKey oBaseKey, string sRegKey, string sRegValue)
        {
            RegistryKey oRegKey = oBaseKey.OpenSubKey(sRegKey);

            if (oRegKey == null) {
                // No luck, try searching in Wow6432Node where x64 32-bit software lives
                sRegKey = Regex.Replace(sRegKey, MRegistry.SOFTWAREKEY, MRegistry.WOW6432NODEKEY, RegexOptions.IgnoreCase);
                // The retry always opens under LocalMachine, whatever hive was passed; e.g.
                // "Software\Foo" becomes "SOFTWARE\Wow6432Node\Foo", matched case-insensitively.
                oRegKey = Registry.LocalMachine.OpenSubKey(sRegKey);
            }

            // Null when neither path opened; GetValue also returns null when the value name is
            // absent.
            return (oRegKey != null) ? oRegKey.GetValue(sRegValue) : null;
        }
    }
}
