using System;
using System.Runtime.InteropServices;
using System.Text;


namespace telneno.GlobalSettingsUpdate
{
    partial class Program
    {
        #region Global Settings ATTRIBUTES

        //The path of the dll
        private const string GLOBAL_SETTINGS_DLL_PATH = @"GlobalSettings.dll";

        //The 2 accepted arguments are -s and -m, once one is found it is immediately computed
        private const string ARG_GLOBAL_SETTINGS = "-s";
        /// <summary>
        /// Comparison is exact and case-sensitive, so "-M" is not recognised.
        /// </summary>
        private const string ARG_MIGRATION = "-m";

        #endregion

        /// <summary>
        /// The import of the dll that allows the dynamic import of the GlobalSettings dll
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr LoadLibrary(string lpFileName);

        /// <summary>
        /// The import of the function to update the global settings dynamically
        /// </summary>
        /// <param name="sSettingsJson"></param>
        /// <returns></returns>
        [DllImport("GlobalSettings.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SaveSettings(StringBuilder sSettingsJson);
        
        /// <summary>
        /// The starting point of the application
        /// The application could be used with 2 arguments, in any order or a single time
        /// "-s" is followed by the json GlobalSettings string
        /// Or "-m" is followed by the xml configuration file path
        /// </summary>
        /// <param name="args">All the arguments passed to the application</param>
        static int Main(string[] args)
        {
            // Stays OK when no pair matches, so unknown flags or empty values still return
            // success.
            int nReturn = (int)EReturnCode.OK;

            // An odd count is only reported; the loop below skips the trailing unpaired argument
            // and processing continues.
            if ((args.Length % 2) != 0)
            {
                Console.WriteLine("Wrong amount of arguments passed.");
            }

            // Arguments are read as flag/value pairs, so steps of two keep every flag at an even
            // index; with 3 args only indices 0 and 1 are used.
            for (int nNbrArg = 0; nNbrArg + 1 < args.Length; nNbrArg += 2)
            {
                //json string right after the "-s" argument
                if (args[nNbrArg] == ARG_GLOBAL_SETTINGS && !string.IsNullOrEmpty(args[nNbrArg + 1]))
                {
                    // Repeated "-s" pairs are each saved in order; a later failure stops the loop
                    // after earlier saves have already been applied.
                    nReturn = UpdateGlobalSettings(args[nNbrArg + 1]);
                    if (nReturn != (int)EReturnCode.OK)
                    {
                        //Something went wrong, no need to continue
                        break;
                    }
                }
                //xml path string right after the "-m" argument
                else if (args[nNbrArg] == ARG_MIGRATION && !string.IsNullOrEmpty(args[nNbrArg + 1]))
                {
                    GlobalSettingsMigration oMigration = new GlobalSettingsMigration(args[nNbrArg + 1]);
                    string sJsonSettings;
                    nReturn = oMigration.GetJsonSettings(out sJsonSettings);

                    if (nReturn == (int)EReturnCode.OK)
                    {
                        // The native save runs only when the XML was read; an XML error code is
                        // returned unchanged.
                        nReturn = UpdateGlobalSettings(sJsonSettings);
                    }

                    if (nReturn != (int)EReturnCode.OK)
                    {
                        break;
                    }
                }
            }

            return nReturn;
        }
    }
}
