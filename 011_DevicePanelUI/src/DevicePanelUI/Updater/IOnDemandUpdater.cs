/*
 * Contract for a component that checks for an update when asked.
 */
namespace DevicePanelUI.Updater {
    interface IOnDemandUpdater {
        void CheckForUpdate();
    }
}
