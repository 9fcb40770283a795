/*
 * Check box whose checked state is exposed as an untyped BoundValue for data binding, raising
 * BoundValueChanged whenever the check state changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MotionUI
{
    /// <summary>
    /// Check box used as a title, exposing its checked state as a bindable value.
    /// </summary>
    class CheckTitleArea : System.Windows.Forms.CheckBox
    {
        public event System.EventHandler BoundValueChanged;

        /// <summary>
        /// Boolean value of the check box
        /// </summary>
        [Browsable(false)]
        [Bindable(true)] 
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object BoundValue
        {
            get 
            { 
                return base.Checked;
            }
            set
            {
                // Null, or anything Convert.ToBoolean rejects such as "yes", leaves flag false and
                // unchecks the box.
                bool flag = false;

                try
                {
                    if ( value != null )
                        flag = Convert.ToBoolean(value);
                }
                catch
                {
                }

                // CheckBox raises CheckedChanged only when the state actually changes, so
                // assigning the current value fires neither event.
                base.Checked = flag;
            }
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Raised before the base call, so BoundValueChanged listeners see the new state before
            // CheckedChanged subscribers run.
            OnBoundValueChanged();
            base.OnCheckedChanged(e);
        }

        protected void OnBoundValueChanged()
        {
            if (BoundValueChanged != null)
                BoundValueChanged(this, EventArgs.Empty);
        }
    }
}
