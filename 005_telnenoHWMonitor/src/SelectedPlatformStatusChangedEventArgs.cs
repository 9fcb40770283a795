using System;

namespace telneno.HWMonitor
{
    /// <summary>
    /// A class to hold the data for a SelectedPlatformStatusChangedEvent.
    /// </summary>
    public class SelectedPlatformStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Member variable, the currently selected platform.
        /// </summary>
        private readonly Platform m_oSelectedPlatform;


        /// <summary>
        /// Constructor of SelectedPlatformStatusChangedEventArgs
        /// </summary>
        /// <param name="oSelectedPlatform">The currently selected Platform.</param>
        public SelectedPlatformStatusChangedEventArgs(Platform oSelectedPlatform)
        {
            // The platform is stored as passed and is never checked for null.
            m_oSelectedPlatform = oSelectedPlatform;
        }


        /// <summary>
        /// Property SelectedPlatform.
        /// </summary>
        public Platform SelectedPlatform 
        { 
            // Read-only, so handlers cannot swap the platform carried by the event.
            get
            {
                return m_oSelectedPlatform;
            }
        }
    }
}
