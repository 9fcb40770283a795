using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevicePanelUI.Controls
{
	/// <summary>
	/// UserControl that manage a LabelTextBox and extends it with a Slider control.
	/// </summary>
	public class SliderArea : InputArea
	{
		/// <summary>
		/// Default Constructor
		/// </summary>
		public SliderArea()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

        #region Methods

        /// <summary>
        /// Reset the controls values.
        /// </summary>
        public override void Reset()
		{
			base.Reset();
			// ValueDefault is in display units, so it passes through Offset and ScaleFactor like
			// any other Value write.
			Value = ValueDefault;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get or set the value to offset the numeric and slider item values
		/// </summary>
		[Category("Data")]
        [DefaultValue(0)]
        public decimal Offset
		{
			get { return m_dOffset;}
			set { m_dOffset = value; }
		}

		/// <summary>
		/// Get or set the value to multiple the numeric and slider item values.
		/// Default value is 1. Reset to 0 is <b>not</b> allowed.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// when writing 0 (Reset to 0 is <b>not</b> allowed).
		/// </exception>
		[Category("Data")]
		[DefaultValue(1)]
		public decimal ScaleFactor
		{
			get { return m_dScale; }
			set
			{
				// Zero is refused because the Value setter divides by the scale.
				if (value==0)
					throw new ArgumentOutOfRangeException();

				m_dScale = value; 
			}
		}

		/// <summary>
		/// Get or set the value displayed in the numeric control and slider value
		/// </summary>
		[Category("Data")]
		[Bindable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual decimal Value
        {
			// Display value = raw × ScaleFactor + Offset. With scale 0.5 and offset 10, raw 40
			// shows as 30, and writing 30 stores (30 − 10) ÷ 0.5 = 40.
			get { return (InternalValue * m_dScale)+m_dOffset; }
			set { InternalValue = (value-m_dOffset)/m_dScale; }
		}

		/// <summary>
		/// Generic binded value (Value)
		/// </summary>
		[Browsable(false)]
		[Bindable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public override object BoundValue
		{
			get { return Value; }
			set 
            {
                try
                {
                    // Null and unconvertible objects both become 0, which is then clipped to the
                    // range.
                    Value = value == null ? 0 : Convert.ToDecimal(value);
                }
                catch ( Exception )
                {
                    Value = 0;
                }
            }
		}

		/// <summary>
        /// Get or set the default value for the NumericUpDown (nothing to do with the value)
        /// </summary>
        [Category("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public decimal ValueDefault
		{
            get { return m_dDefault; }
            set { m_dDefault = value; }
		}
  
		/// <summary>
		/// Get or set the <b>raw</b> value displayed in the numeric control and slider value
		/// </summary>
		[Category("Data")]
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public decimal InternalValue
		{
			get { return m_oNumeric.Value; }
			protected set
			{
				// Clip first, because NumericUpDown and TrackBar throw for values outside their
				// bounds. Minimum and Maximum are in raw units, not display units.
				value = ClipValue(value);

				// This raises ValueChanged, whose handler re-enters this setter with the same
				// value. The nesting ends because an unchanged NumericUpDown value raises no
				// event.
				m_oNumeric.Value = value;
				// Slider position = raw ÷ Increment, rounded. Raw 2.35 with increment 0.1 gives
				// position 24, because 23.5 rounds to even.
				m_oSlider.Value = (int)Math.Round(value/Increment);

				OnBoundValueChanged();
			}
		}

		/// <summary>
		/// Get or set the minimum inclusive value for the numeric and slider control.
		/// </summary>
		[Category("Data")]
		[DefaultValue(0)]
		public decimal Minimum
		{
			get { return m_oNumeric.Minimum; }
			set
			{
				m_oNumeric.Minimum = value;
				// Slider bounds are counted in Increment steps: minimum 5 with increment 0.5 gives
				// 10.
				m_oSlider.Minimum = (int)Math.Round(value/Increment);
			}
		}

		/// <summary>
		/// Get or set the maximum inclusive value for the numeric and slider control.
		/// </summary>
		[Category("Data")]
		[DefaultValue(100)]
		public decimal Maximum
		{
			get { return m_oNumeric.Maximum; }
			set
			{
				m_oNumeric.Maximum = value;
				m_oSlider.Maximum = (int)Math.Round(value/Increment);
			}
		}

		/// <summary>
		/// Get or set the increment to apply to the NumericUpDown component.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// If sIncrement is less or equal to zero.
		/// </exception>
		[Category("Data")]
		[DefaultValue(1)]
		public decimal Increment
		{
			get { return m_oNumeric.Increment; }
			set
			{
				if (value <= 0)
					throw new ArgumentOutOfRangeException();

				decimal dOldIncrement = m_oNumeric.Increment;
				m_oNumeric.Increment = value;

				// Change decimal place to avoid "0.01"
				int nDecimalPlace = 0;
				// Digits shown = ceil(log10(1 ÷ increment)). An increment of 0.05 gives 2 places,
				// 0.5 gives 1, and 1 or more gives 0.
				if (value<1) 
					nDecimalPlace = (int)Math.Ceiling(Math.Log10(1.0/(double)value));
				m_oNumeric.DecimalPlaces = nDecimalPlace;

				// Adjust the position of the slider (on min and max)
				m_oSlider.Minimum = (int)((decimal)m_oSlider.Minimum*dOldIncrement/value);
				m_oSlider.Maximum = (int)((decimal)m_oSlider.Maximum*dOldIncrement/value);

				// SmallChange is for keyboard arrows
				m_oSlider.SmallChange = 1;
			}
		}

		/// <summary>
		/// Get or set the number of ticks displayed on the Track Bar.
		/// </summary>
		[Category("Data")]
		[DefaultValue(5)]
		public int TickFrequency
		{
			get { return m_oSlider.TickFrequency; }
			set { m_oSlider.TickFrequency = value; }
		}

		#endregion

		#region Inherited Methods

		public override void RegisterToolTip(ToolTipWrapper oToolTip, string sCaption)
		{
			base.RegisterToolTip(oToolTip, sCaption);

			// Register ToolTip in the slide
			oToolTip.SetToolTip(m_oSlider, sCaption);

			// Register ToolTip in the Numeric
			oToolTip.SetToolTip(m_oNumeric, sCaption);
		}

		#endregion

		#region Protected methods

		protected decimal ClipValue(decimal dValue)
		{
			if (dValue < Minimum)
				dValue = Minimum;

			if (dValue > Maximum)
				dValue = Maximum;

			return dValue;
		}

		#endregion

		#region Private Methods

		#region Event Handlers

		/// <summary>
		/// Change the value of the numeric box
		/// </summary>
		private void	m_oSlider_Scroll(object sender, EventArgs e)
		{
			// Scroll fires only for user moves, so the slider write inside InternalValue does not
			// come back here. Position 24 × increment 0.1 gives raw 2.4.
			InternalValue = m_oSlider.Value*Increment;
		}
		
		/// <summary>
		/// Change the slider to match the numeric value.
		/// </summary>
		private void m_oNumeric_ValueChanged(object sender, EventArgs e)
		{
			InternalValue = m_oNumeric.Value;
		}

		#endregion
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
            this.m_oSlider = new System.Windows.Forms.TrackBar();
            this.m_oNumeric = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.m_oSlider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_oNumeric)).BeginInit();
            this.SuspendLayout();
            // 
            // m_oSlider
            // 
            this.m_oSlider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_oSlider.Location = new System.Drawing.Point(259, -1);
            this.m_oSlider.Maximum = 100;
            this.m_oSlider.Name = "m_oSlider";
            this.m_oSlider.Size = new System.Drawing.Size(262, 45);
            this.m_oSlider.TabIndex = 2;
            this.m_oSlider.TickFrequency = 5;
            this.m_oSlider.Value = 35;
            this.m_oSlider.Scroll += new System.EventHandler(this.m_oSlider_Scroll);
            // 
            // m_oNumeric
            // 
            this.m_oNumeric.Location = new System.Drawing.Point(194, 3);
            this.m_oNumeric.Name = "m_oNumeric";
            this.m_oNumeric.Size = new System.Drawing.Size(64, 20);
            this.m_oNumeric.TabIndex = 1;
            this.m_oNumeric.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.m_oNumeric.ValueChanged += new System.EventHandler(this.m_oNumeric_ValueChanged);
            // 
            // SliderArea
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_oNumeric);
            this.Controls.Add(this.m_oSlider);
            this.Name = "SliderArea";
            this.Controls.SetChildIndex(this.m_oSlider, 0);
            this.Controls.SetChildIndex(this.m_oNumeric, 0);
            this.Controls.SetChildIndex(this.m_oLabel, 0);
            this.Controls.SetChildIndex(this.m_oResetButton, 0);
            ((System.ComponentModel.ISupportInitialize)(this.m_oSlider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_oNumeric)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region Attributes

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TrackBar		m_oSlider;
		protected System.Windows.Forms.NumericUpDown m_oNumeric;
		/// <summary>
		/// Starts at 1 because zero would divide by zero in the Value setter.
		/// </summary>
		private decimal								m_dScale = 1;
		private decimal								m_dOffset;
      private decimal								m_dDefault;

        #endregion
    }
}
