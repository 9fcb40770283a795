using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevicePanelUI.Controls
{
	/// <summary>
	/// Same component as SleiderArea but with 10^x functions applied on
	/// the slider and the numeric value. This class is to achieve simulate
	/// logarithm position of the slider.
	/// </summary>
	public class LogSliderArea : SliderArea
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public LogSliderArea()
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Properties

		/// <summary>
		/// Return the logarithm value of the slider
		/// </summary>
		[Category("Data")]
		public override decimal Value
		{
			// Display = 10^((raw + Offset) ÷ ScaleFactor). With offset 0 and scale 1, raw 2 shows
			// as 100. A raw value of 0 or below shows as 0. The raw value is clipped to the log of
			// Minimum and Maximum, so the display stays within them (and within decimal's range).
			get { return LinToLog(ClipLinValue(InternalValue)); }
			// Inverse: raw = ScaleFactor × log10(display) − Offset, rounded to the numeric's
			// decimal places, so 100 gives 2, then clipped the same way. Display values of 0 or
			// below map to raw 0.
			set { InternalValue = ClipLinValue(LogToLin(value)); }
		}

		protected decimal ClipLinValue(decimal dLinValue)
		{
			decimal dMax = LogToLin(Maximum);
			decimal dMin = LogToLin(Minimum);

			if ( dLinValue < dMin )
				dLinValue = dMin;

			if ( dLinValue > dMax )
				dLinValue = dMax;

			return dLinValue;
		}

		#endregion

		#region Private Methods

		private decimal LinToLog(decimal dLinValue)
		{
			decimal dLogValue = 0;
			if (dLinValue > 0)
				dLogValue = Power10((dLinValue + Offset) / ScaleFactor);
			return dLogValue;
		}

		private decimal LogToLin(decimal dLogValue)
		{
			decimal dLinValue = 0;
			if (dLogValue > 0)
				dLinValue = Round(ScaleFactor * Log10(dLogValue) - Offset, m_oNumeric.DecimalPlaces);
			return dLinValue;
		}

		private decimal Round(decimal dValue, int nDecimals)
		{
			// Work goes through double, so results keep only about 15 significant digits.
			return Convert.ToDecimal(Math.Round(Convert.ToDouble(dValue), nDecimals));
		}
      
		private decimal Power10(decimal dValue)
		{
			// Convert.ToDecimal throws OverflowException once the power leaves the decimal range,
			// at an exponent a little above 28.
			return Convert.ToDecimal(Math.Pow(10, Convert.ToDouble(dValue)));
		}

		private decimal Log10(decimal dValue)
		{
			return Convert.ToDecimal(Math.Log10(Convert.ToDouble(dValue)));
		}
		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
		}
		#endregion

		private System.ComponentModel.IContainer components;

  
	}
}
