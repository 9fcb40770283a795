/*
 * Contract for controls that accept a tooltip object and its caption.
 */
namespace DevicePanelUI.Controls {
    internal interface IToolTipWrapper {
        void RegisterToolTip(ToolTipWrapper oToolTip, string sCaption);
    }
}
