using HWMonitor;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Detailed control of a selected platform (title).
    /// </summary>
    public partial class GlobalControlDetailTitle : GlobalControlDetail
    {
        /// <summary>
        /// Enables or disables the display of the title.
        /// </summary>
        public bool Enable
        {
            get { return m_oBtnBackground.Enable; }
            set { m_oBtnBackground.Enable = value; }
        }

        /// <summary>
        /// Gets the button with title's background image.
        /// </summary>
        protected override Button BtnBackground
        {
            get { return m_oBtnBackground; }
        }

        /// <summary>
        /// Gets the status LED.
        /// </summary>
        protected override Image StatusLed
        {
            get { return imgStatusLed; }
        }

        /// <summary>
        /// Constructs the detailed control (title) of specified platform.
        /// </summary>
        /// <param name="oPlatform">Selected platform in the global overview.</param>
        public GlobalControlDetailTitle(Platform oPlatform) : base(oPlatform)
        {
        }

        /// <summary>
        /// Performs the initialization of the title.
        /// </summary>
        protected override void Initialize()
        {
            // Must run before any member touches the named elements, which are null until the XAML
            // is loaded.
            InitializeComponent();
        }

        /// <summary>
        /// Updates the text description of title with actual values.
        /// </summary>
        protected override void InitText()
        {
            // All three labels are reset first, so repeated calls rebuild the title rather than
            // append to earlier text.
            m_oLblError.Content = "";
            m_oLblName.Inlines.Clear();
            m_oLblName2.Content = "";

            // Update displayed component name and ID
            Component oLocalParent = (Component)Platform.Parent;
            string strName = oLocalParent.ToString();
            // The parent's text must contain ':'; without one IndexOf returns -1 and Substring
            // throws. Only the first ':' splits, so "Drive:Axis:1" gives type "Drive" and name
            // "Axis:1".
            string strComponentType = strName.Substring(0, strName.IndexOf(":"));
            string strComponentName = strName.Substring(strName.IndexOf(":") + 1);

            m_oLblName.Inlines.Add(new Bold(new Run(strComponentType)));
            m_oLblName.Inlines.Add(new Run(strComponentName));

            if (!Platform.IsVirtual)
            {
                m_oLblName2.Content = string.Format(CultureInfo.InvariantCulture, "Platform {0}", Platform);
            }

            ActuatorControlModule oLocalMasterACM = Platform.GetMasterACM();
            if (oLocalMasterACM != null)
            {
                string strLocalId = oLocalMasterACM.Id;
                if (!string.IsNullOrWhiteSpace(strLocalId))
                {
                    // Appends to whatever line 95 set; for a virtual platform the label holds only
                    // " (id)" with a leading space.
                    m_oLblName2.Content += string.Format(" ({0})", strLocalId);
                }
            }

            // Content is empty here when the platform is virtual and no master ACM id was
            // appended, so the label collapses instead of leaving a blank line.
            if (string.IsNullOrEmpty((string)m_oLblName2.Content))
            {
                m_oLblName2.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                m_oLblName2.Visibility = System.Windows.Visibility.Visible;
            }

            // Update platform's state description
            if (Platform.IsVirtual || Platform.GetConfiguration == Platform.EConfiguration.eUnDefined)
            {
                m_oLblError.Content = oLocalParent.OverallState.Description;
            }
            else
            {
                m_oLblError.Content = Platform.OverallState.Description;
            }

            // Update color of the state description according to the alarms present in the system
            if (oLocalParent.PropagatedAlarmPresent(true))
            {
                // The inner check only runs when PropagatedAlarmPresent(true) holds, so gray wins
                // over yellow when both calls report alarms.
                if (oLocalParent.PropagatedAlarmPresent(false))
                {
                    // other alarm => light gray
                    m_oLblError.Foreground = Brushes.LightGray;
                }
                else
                {
                    // alarm present => light yellow
                    m_oLblError.Foreground = Brushes.LightYellow;
                }
            }
            else
            {
                // no alarm => white
                m_oLblError.Foreground = Brushes.White;
            }
        }

    }
}
