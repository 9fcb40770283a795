/*
 * Fills the table form of a platform tile: it names the elements the base class draws into, and
 * writes the name and error labels whenever the base class asks for text.
 */
using System;
using System.Globalization;
using System.Runtime.Versioning;
using System.Windows.Controls;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Interaction logic for GlobalControlDetailTable.xaml
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class GlobalControlDetailTable : GlobalControlDetail
    {
        protected override Button BtnBackground
        { 
            get { return m_oBtnBackground; } 
        }
        
        protected override Image StatusLed
        { 
            get { return imgStatusLed; }
        }

        public GlobalControlDetailTable(Platform oPlatform) : base(oPlatform)
        {

        }

        /// <summary>
        /// Called from the base constructor, so the XAML elements exist before any base update
        /// runs.
        /// </summary>
        protected override void Initialize()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The name is the parent alone for a virtual platform. Otherwise, with a parent that
        /// prints "Rack A" and platform "1", it reads "Rack A, Platform 1". " (id)" is appended
        /// when the master device has a non-blank Id. The error text comes from the parent when the
        /// platform is virtual or its configuration is eUnDefined.
        /// </summary>
        protected override void InitText()
        {
            Component parent = this.Platform.Parent;

          
            if (this.Platform.IsVirtual)
            {
                m_oLblName.Content = string.Format(CultureInfo.InvariantCulture, "{0}", parent);
            }
            else
            {
                m_oLblName.Content = string.Format(CultureInfo.InvariantCulture, "{0}, Platform {1}", parent, this.Platform);
            }
            //Add device ID in label content
            var device = this.Platform.GetMasterACM();
            if (device != null)
            {
                var deviceID = device.Id;
                if(!(String.IsNullOrWhiteSpace(deviceID)))m_oLblName.Content = m_oLblName.Content + String.Format(" ({0})", deviceID);
            }
           


                if (this.Platform.IsVirtual || this.Platform.GetConfiguration == Platform.EConfiguration.eUnDefined)
            {
                m_oLblError.Content = parent.OverallState.Description;
            }
            else
            {
                m_oLblError.Content = this.Platform.OverallState.Description;
            }

            // The error label is DarkGray when both PropagatedAlarmPresent calls return true,
            // Orange when only the call with true does, and Black otherwise.
            if (parent.PropagatedAlarmPresent(true))
            {
                if (parent.PropagatedAlarmPresent(false))
                {
                    m_oLblError.Foreground = System.Windows.Media.Brushes.DarkGray;
                }
                else
                {
                    m_oLblError.Foreground = System.Windows.Media.Brushes.Orange;
                }
            }
            else
            {
                m_oLblError.Foreground = System.Windows.Media.Brushes.Black;
            }
        }
    }
}
