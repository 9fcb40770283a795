/*
 * Carries a fixed parent, child and ComponentEvent for one component change; the constructor sets
 * all three and they are only read afterwards. ActuatorControlModule.RemoveComponent builds one
 * with itself as parent, the removed child and ComponentEvent.REMOVE, then passes it to
 * OnChildModified.
 */
using System;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Defines a class for component modification events (Add, Remove,Update).
    /// <remarks>Implements the Observer Pattern (Event Driven)</remarks>
    /// </summary>
    public class ComponentChangedEventArgs : EventArgs
    {

        #region Members

        private readonly ComponentEvent m_action;

        private readonly Component m_component;

        private readonly Component m_parent;

        #endregion Members

        #region Constructors

        /// <summary>
        /// Arguments are stored exactly as given, with no null checks.
        /// </summary>
        public ComponentChangedEventArgs(Component parent, Component child, ComponentEvent action)
        {
            m_parent = parent;
            m_component = child;
            m_action = action;
        }

        #endregion Constructors

        #region Properties

        public Component Parent
        {
            get
            {
                return m_parent;
            }
        }

        public Component Component
        {
            get
            {
                return m_component;
            }
        }

        public ComponentEvent Action
        {
            get
            {
                return m_action;
            }
        }

        #endregion Properties
    }
}
