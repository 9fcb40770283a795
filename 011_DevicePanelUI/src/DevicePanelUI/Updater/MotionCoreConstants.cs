/*
 * Constants for the updater: the installed product version, read once when the type is
 * initialized, plus the update feed, the product names, the setup path inside the downloaded
 * archive and the registry value that disables updates.
 */
using System;
using telneno;

namespace DevicePanelUI.Updater
{
    public static class MotionCoreConstants
    {
        public readonly static Version g_sVersion = new Version(MMsiUtils.GetMsiProductVersion(REGISTRY_APP_NAME, false));

        public const string APPCAST_URL = @"https://updates.example/updater/MotionCore/MotionCore.xml";
        public const string REGISTRY_APP_NAME = @"Motion Core";
        public const string UI_APP_NAME = @"TELNENO Motion Core";
        public const string ZIP_RELATIVE_SETUP_PATH = @"MotionCore\Setup.exe";

        public const string MOTIONCORE_REGPATH = @"SOFTWARE\TELNENO\Motion Core";
        public const string MOTIONCORE_DISABLE_UPDATER_REGVALUE = @"UpdaterDisabled";
    }
}
