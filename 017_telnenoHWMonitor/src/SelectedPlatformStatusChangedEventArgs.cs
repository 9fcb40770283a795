/*
 * Event data carrying the selected platform, set once in the constructor and exposed read-only.
 */
using System;

namespace telneno.HWMonitor
{
	public class SelectedPlatformStatusChangedEventArgs : EventArgs
    {
        private readonly Platform m_oSelectedPlatform;

        public SelectedPlatformStatusChangedEventArgs(Platform oSelectedPlatform)
        {
            m_oSelectedPlatform = oSelectedPlatform;
        }

        public Platform SelectedPlatform => m_oSelectedPlatform;
    }
}
