using System;
using System.Text;

namespace telneno.GlobalSettingsUpdate
{
    /// <summary>
    /// Codes returned by Main; the migration adds its own negative codes (-10, -11).
    /// </summary>
    enum EReturnCode
    {
        OK = 0,
        ERROR_LIBRARY_NOT_LOADED = -1,
    }

    partial class Program
    {
        /// <summary>
        /// Loads the GlobalSettings library, then hands it the settings JSON; the library's own
        /// code is returned as is.
        /// </summary>
        /// <param name="sSettingsJson">The GlobalSettings json string</param>
        /// <returns>EReturnCode.OK when the settings were saved</returns>
        private static int UpdateGlobalSettings(string sSettingsJson)
        {
            if (LoadLibrary(GLOBAL_SETTINGS_DLL_PATH) == IntPtr.Zero)
            {
                Console.WriteLine("Unable to load " + GLOBAL_SETTINGS_DLL_PATH);
                return (int)EReturnCode.ERROR_LIBRARY_NOT_LOADED;
            }

            return SaveSettings(new StringBuilder(sSettingsJson));
        }
    }
}
