/*
 * Wraps a drop-down list in the labelled input area and exposes its selection as an integer. Value
 * adds Offset to the selected index on read; on write it subtracts Offset and then clips to the
 * item range. BoundValue and Reset both go through Value, so every write is shifted and clipped
 * the same way. Any change of selection raises the bound-value notification, whether it comes from
 * code or from the user.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace DevicePanelUI.Controls
{
    public partial class ComboArea : InputArea
    {
        /// <summary>
        /// Value that Reset restores, given in offset terms rather than as a raw index.
        /// </summary>
        private int m_nDefault;
        /// <summary>
        /// Added to the selected index to form Value; with Offset 1 the first item reads as 1.
        /// </summary>
        private int m_nOffset;

        #region Construction
        public ComboArea()
        {
            InitializeComponent();
        }
        #endregion

        #region InputArea Methods
        public override void Reset()
        {
            base.Reset();
            // Goes through Value, so the default is shifted by Offset and clipped to the list.
            this.Value = this.ValueDefault;
        }
        #endregion

        #region Properties
        [Category("Data"), DefaultValue(0)]
        public int Offset
        {
            get
            {
                return m_nOffset;
            }
            set
            {
                m_nOffset = value;
            }
        }

        [Category(@"Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Value
        {
            // With nothing selected SelectedIndex is -1, so Value reads Offset - 1.
            get { return InternalValue + m_nOffset; }
            // Example: Offset 1 and three items; Value = 5 gives 4, which is clipped to index 2
            // and reads back as 3.
            set { InternalValue = ClipValue(value - m_nOffset); }
        }

        [Browsable(false), Bindable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override object BoundValue
        {
            get { return Value; }
            set
            {
                // Null and any value that cannot be converted to an int both become 0, which is
                // then shifted and clipped like any other write.
                try
                {
                    if(value == null)
                    {
                        Value = 0;
                    }
                    else
                    {
                        Value = Convert.ToInt32(value);
                    }
                }
                catch(Exception)
                {
                    Value = 0;
                }
            }
        }

        [Category(@"Data"), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int ValueDefault
        {
            get { return m_nDefault; }
            set { m_nDefault = value; }
        }

        [Category(@"Data"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int InternalValue
        {
            get
            {
                return m_oCombo.SelectedIndex;
            }
            protected set
            {
                m_oCombo.SelectedIndex = value;
                // Raised here as well as from the SelectedIndexChanged handler, so callers are
                // notified even when the index does not change.
                OnBoundValueChanged();
            }
        }

        [Category(@"Data"), Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get { return m_oLabel.Text; }
            set { m_oLabel.Text = value; }
        }

        [Category("Data"), Editor(@"System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", typeof(UITypeEditor)), Localizable(true), MergableProperty(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ComboBox.ObjectCollection Items
        {
            get
            {
                return m_oCombo.Items;
            }
        }
        #endregion

        #region InputArea Overrides
        public override void RegisterToolTip(ToolTipWrapper oToolTip, string sCaption)
        {
            base.RegisterToolTip(oToolTip, sCaption);
            // Also attaches the caption to the drop-down itself.
            oToolTip.SetToolTip(m_oCombo, sCaption);
        }
        #endregion

        private void m_oCombo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Covers selections made by the user, which do not pass through the InternalValue
            // setter.
            OnBoundValueChanged();
        }

        /// <summary>
        /// Limits an index to 0..Count-1; with an empty list the second test lowers 0 to -1, which
        /// leaves nothing selected.
        /// </summary>
        protected int ClipValue(int nValue)
        {
            if(nValue < 0)
            {
                nValue = 0;
            }
            if(nValue >= this.Items.Count)
            {
                nValue = this.Items.Count - 1;
            }
            return nValue;
        }
    }
}
