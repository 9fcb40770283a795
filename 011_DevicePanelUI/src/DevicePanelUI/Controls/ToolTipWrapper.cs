using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using DevicePanelUI.Controls;
using System.Windows.Forms;

namespace DevicePanelUI.Controls
{
	/// <summary>
	/// Wrapper for the ToolTip control and it's custom controls.
	/// Class uses the default behavior of the Windows.Forms.ToolTip
	/// with the additional effect added controls that implement
	/// IToolTipWrapper.
	/// </summary>
	[ProvideProperty("ToolTip", typeof(Control))]
	[DefaultEvent("Popup")]
	[ToolboxItemFilter("System.Windows.Forms")]
	public class ToolTipWrapper : ToolTip
	{

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public ToolTipWrapper()
		{
		}

		/// <summary>
		/// Constructor mirroring the Windows.Forms.ToolTip
		/// </summary>
		/// <param name="iCont"></param>
		public ToolTipWrapper(IContainer iCont) : base(iCont)
		{
		}

		#endregion

		#region ToolTipWrapper Members

		#region Overload Windows.Forms.ToolTip

		/// <summary>
		/// Check that the target is a control and not a type of
		/// Windows.Forms.ToolTip.
		/// </summary>
		public bool CanExtend(object oTarget) 
		{
			// Decides which components get the extended ToolTip property: any Control except a
			// ToolTip.
			if(oTarget is System.Windows.Forms.Control && !(oTarget is System.Windows.Forms.ToolTip))
				return true;

			return false;
		}

		/// <summary>
		/// Get the tooltip caption of the control.
		/// </summary>
		[DefaultValue("")]
		[Editor("System.ComponentModel.Design.MultilineStringEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(System.Drawing.Design.UITypeEditor))]
		[Localizable(true)]
		public string GetToolTip(Control oControl) 
		{
			return base.GetToolTip(oControl);
		}

		/// <summary>
		/// Overide to set the tooltip caption. If control is custom
		/// control it will set the caption in the instance of the control.
		/// </summary>
		public void SetToolTip(Control oControl, string sCaption)
        {
            // This hides ToolTip.SetToolTip rather than overriding it, so calls through a
            // ToolTip-typed reference skip the forwarding below.
            base.SetToolTip(oControl, sCaption);

            // The InputArea and SliderArea children passed back here are not InputAreas, so the
            // forwarding does not recurse.
            if (oControl is InputArea)
                ((InputArea)oControl).RegisterToolTip(this, sCaption);
        }

        #endregion

        #endregion
    }
}
