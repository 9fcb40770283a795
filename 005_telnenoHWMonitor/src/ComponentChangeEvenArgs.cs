namespace telneno.HWMonitor
{
    using System;

    /// <summary>
    /// Component change events
    /// </summary>
    public enum ComponentEvent
    {
        /// <summary>
        /// New component was added
        /// </summary>
        ADD,

        /// <summary>
        /// Component was removed
        /// </summary>
        REMOVE
    }


    /// <summary>
    /// Event arguments for change component events
    /// </summary>
    public class ComponentChangedEventArgs : EventArgs
    {
        /// <summary>
        /// These are immutable event data, set once in the constructor.
        /// </summary>
        private readonly ComponentEvent m_action;
        private readonly Component m_component;
        private readonly Component m_parent;


        /// <summary>
        /// Initializes a new instance of the <see cref="ComponentChangedEventArgs"/> class.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="child">The child.</param>
        /// <param name="action">The action.</param>
        public ComponentChangedEventArgs(Component parent, Component child, ComponentEvent action)
        {
            m_parent = parent;
            m_component = child;
            m_action = action;
        }
        
        /// <summary>
        /// Gets the parent.
        /// </summary>
        /// <value>The parent.</value>
        public Component Parent
        {
            get { return m_parent; }
        }

        /// <summary>
        /// Gets the component.
        /// </summary>
        /// <value>The component.</value>
        public Component Component
        {
            get { return m_component; }
        }

        /// <summary>
        /// Gets the action.
        /// </summary>
        /// <value>The action.</value>
        public ComponentEvent Action
        {
            get { return m_action; }
        }
    }
}
