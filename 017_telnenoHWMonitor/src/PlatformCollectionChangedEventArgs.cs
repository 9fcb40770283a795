/*
 * Carries a list of platforms to event subscribers; the list given to the constructor is kept and
 * returned as the same reference.
 */
using System;
using System.Collections.Generic;

namespace telneno.HWMonitor
{
    public class PlatformCollectionChangedEventArgs : EventArgs
    {
        private readonly IList<Platform> m_platforms;

        public PlatformCollectionChangedEventArgs(IList<Platform> platformCollection)
        {
            m_platforms = platformCollection;
        }

        /// <summary>
        /// Retourne les plateformes.
        /// </summary>
        public IList<Platform> PlatformCollection
        {
            get { return m_platforms; }
        }
    }
}
