using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevicePanelUI.Controls
{
	/// <summary>
	/// UserControl that contains a Label in the left, a resetButton on the right and optionally
	/// a center area.
	/// </summary>
	public class InputArea : UserControl, IToolTipWrapper
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public InputArea()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        /// <summary>
        /// The name follows the &lt;Property&gt;Changed pattern, so Windows Forms binding on
        /// BoundValue picks up these notifications.
        /// </summary>
        public event System.EventHandler BoundValueChanged;

        /// <summary>
        /// Default method which will reset a check box if any.
        /// Typically used by derived class to contribute to Reset() behavior.
        /// </summary>
        public virtual void Reset()
		{
            // Unchecking raises CheckedChanged, whose handler calls Reset again. The nesting stops
            // because assigning an unchanged Checked raises no event, so a derived override can
            // run nested inside itself.
            m_oCheckBox.Checked = false;
		}

        public bool CheckBoxVisibility
        {
            get { return m_oCheckBox.Visible; }
            set
            {
                m_oCheckBox.Visible = value;
                UpdateControlState();
            }
        }

        public bool CheckBoxValue
        {
            get { return m_oCheckBox.Checked; }
            set
            {
                m_oCheckBox.Checked = value;
                UpdateControlState();
            }
        }

        private void UpdateControlState()
        {
            // Children follow the box only while it is shown. A hidden box means there is no
            // override, so the area stays editable.
            bool bEnabled = m_oCheckBox.Checked || !m_oCheckBox.Visible;

            // The box itself is skipped so it can always be checked again.
            foreach (Control oControl in Controls)
                if (oControl != m_oCheckBox)
                    oControl.Enabled = bEnabled;
        }

        /// <summary>
        /// Generic binded value (Value)
        /// </summary>
        [Browsable(false)]
        [Bindable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual object BoundValue
        {
            // A base area carries no value: reads give null and writes are ignored until a derived
            // class overrides this.
            get { return null; }
            set { }
        }

        /// <summary>
        /// Register tooltip wrapper and set "ToolTip on ToolTip" caption
        /// </summary>
        /// <param name="oToolTip">ToolTip wrapper</param>
        /// <param name="sCaption">Caption of the tootip</param>
        public virtual void RegisterToolTip(ToolTipWrapper oToolTip, string sCaption)
        {
            // Register ToolTip in the label
            oToolTip.SetToolTip(m_oLabel, sCaption);

            // Register ToolTip in the RESET button
            oToolTip.SetToolTip(m_oResetButton, "Reset to internal default value.");

            // Register ToolTip in the checkbox
            oToolTip.SetToolTip(m_oCheckBox, "Check to override default value.");
        }

		/// <summary>
		/// Get or the Check box control if the Area
		/// </summary>
		[Category("Data")]
		[DefaultValue(null)]
		public CheckBox EnabledCheckBox
		{
			get { return m_oCheckBox; }
			set
			{
				// Move the CheckedChanged subscription to the new box, so a replaced box no longer
				// resets or disables this area. Assigning null only detaches.
				if (m_oCheckBox != null)
					m_oCheckBox.CheckedChanged -= new System.EventHandler(this.m_oEnabledCheckBox_CheckedChanged);

				m_oCheckBox = value;

				if (m_oCheckBox != null)
					m_oCheckBox.CheckedChanged += new System.EventHandler(this.m_oEnabledCheckBox_CheckedChanged);
			}
		}

        /// <summary>
        /// Get or Set the text displayed by the Label 
        /// </summary>
        [Category("Data")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override String Text
        {
            // Text goes to the label, so the UserControl's own Text is never shown.
            get { return m_oLabel.Text; }
            set { m_oLabel.Text = value; }
        }

        #region Event Handlers

        /// <summary>
        /// Listen to Check Box event, and toggle ON OFF custom controls
        /// </summary>
        private void m_oEnabledCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			CheckBox oCheck = sender as CheckBox;
			if (oCheck != null)
			{
				// Unchecking restores the default before the children are disabled.
				if (!oCheck.Checked)
					Reset();

				UpdateControlState();
			}

            // Raised on every call, even when the sender is not a CheckBox.
            OnBoundValueChanged();
        }

        private void m_oResetButton_Click(object sender, EventArgs e)
        {
            // Base Reset unchecks the override box, so while the box is shown the button also
            // disables the children.
            Reset();
        }

        protected void OnBoundValueChanged()
        {
            if ( BoundValueChanged != null )
                BoundValueChanged(this, EventArgs.Empty);
        }

        #endregion

		#region Component Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InputArea));
            this.m_oLabel = new System.Windows.Forms.Label();
            this.m_oResetButton = new System.Windows.Forms.Button();
            this.m_oCheckBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // m_oLabel
            // 
            this.m_oLabel.Location = new System.Drawing.Point(-3, 3);
            this.m_oLabel.Name = "m_oLabel";
            this.m_oLabel.Padding = new System.Windows.Forms.Padding(3, 5, 0, 0);
            this.m_oLabel.Size = new System.Drawing.Size(181, 20);
            this.m_oLabel.TabIndex = 5;
            this.m_oLabel.Text = "Label";
            // 
            // m_oResetButton
            // 
            this.m_oResetButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.m_oResetButton.Image = ((System.Drawing.Image)(resources.GetObject("m_oResetButton.Image")));
            this.m_oResetButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.m_oResetButton.Location = new System.Drawing.Point(524, 3);
            this.m_oResetButton.Margin = new System.Windows.Forms.Padding(0);
            this.m_oResetButton.Name = "m_oResetButton";
            this.m_oResetButton.Size = new System.Drawing.Size(18, 20);
            this.m_oResetButton.TabIndex = 9;
            this.m_oResetButton.TabStop = false;
            this.m_oResetButton.UseVisualStyleBackColor = true;
            this.m_oResetButton.Click += new System.EventHandler(this.m_oResetButton_Click);
            // 
            // m_oCheckBox
            // 
            this.m_oCheckBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.m_oCheckBox.AutoSize = true;
            this.m_oCheckBox.Location = new System.Drawing.Point(545, 7);
            this.m_oCheckBox.Name = "m_oCheckBox";
            this.m_oCheckBox.Size = new System.Drawing.Size(15, 14);
            this.m_oCheckBox.TabIndex = 10;
            this.m_oCheckBox.UseVisualStyleBackColor = true;
            this.m_oCheckBox.CheckedChanged += new System.EventHandler(this.m_oEnabledCheckBox_CheckedChanged);
            // 
            // InputArea
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_oCheckBox);
            this.Controls.Add(this.m_oResetButton);
            this.Controls.Add(this.m_oLabel);
            this.MaximumSize = new System.Drawing.Size(2000, 30);
            this.MinimumSize = new System.Drawing.Size(300, 30);
            this.Name = "InputArea";
            this.Size = new System.Drawing.Size(562, 30);
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        #region Fields

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Protected so derived areas can reorder them. The check box stays private and is reached
        /// through EnabledCheckBox and CheckBoxValue.
        /// </summary>
        protected System.Windows.Forms.Label m_oLabel;
        protected System.Windows.Forms.Button m_oResetButton;
        private System.Windows.Forms.CheckBox m_oCheckBox;

        #endregion
    }
}
