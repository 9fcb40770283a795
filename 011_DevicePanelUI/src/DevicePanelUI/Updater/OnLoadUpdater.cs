using System.Drawing;
using Dev.Base;
using telneno.MUpdater.OnDemand;
using telneno.MUpdater;

namespace DevicePanelUI.Updater
{
    /// <summary>
    /// Thread routiness run when the updater is executed at application load
    /// </summary>
    class OnLoadUpdater : OnDemandUpdater, IOnDemandUpdater
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="oIcon">Icon to be used by the updater</param>
        /// <param name="sAppCast">Alternate appcast URL (MotionCoreConstants.APPCAST_URL if null)</param>
        public OnLoadUpdater(Icon oIcon, string sAppCast) :
        base(sAppCast ?? MotionCoreConstants.APPCAST_URL,
        MotionCoreConstants.g_sVersion.ToString(3),
        MotionCoreConstants.REGISTRY_APP_NAME,
        false,
        new OnDemandUIFactory(oIcon, MotionCoreConstants.UI_APP_NAME),
        new RegistryUpdaterEnabler(MotionCoreConstants.MOTIONCORE_REGPATH, MotionCoreConstants.MOTIONCORE_DISABLE_UPDATER_REGVALUE))
        {
            // Tells the base updater where the installer sits inside the downloaded archive.
            ZipRelativeSetupPath = MotionCoreConstants.ZIP_RELATIVE_SETUP_PATH;
        }

        /// <summary>
        /// Quietly checks for an update at application load
        /// </summary>
        public void CheckForUpdate()
        {
            CheckForUpdatesQuietly();
        }
    }
}
