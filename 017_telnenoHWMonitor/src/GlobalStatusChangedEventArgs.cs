/*
 * Carries the component tree root to GlobalStatusChangedEvent subscribers after a status reply has
 * been applied.
 */
using System;

namespace telneno.HWMonitor
{
    public class GlobalStatusChangedEventArgs : EventArgs
    {
        private readonly Composite m_rootNode;

        public GlobalStatusChangedEventArgs(Composite rootNode)
        {
            m_rootNode = rootNode;
        }

        /// <summary>
        /// Retourne le rootNode.
        /// </summary>
        public Composite RootNode
        {
            get { return m_rootNode; }
        }
    }
}
