using telneno.HWMonitor.Networking.Communication;
using System.Xml;

namespace telneno.HWMonitor
{
    /// <summary>
    /// The Root component of the tree configuration.
    /// </summary>
    public class Root : Composite
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="message">The configuration received from the server.</param>
        public Root(XmlDocument message) : base(null)
        {
            // Only CommUnit elements are used, wherever they sit in the document; every other
            // element is ignored and an empty result leaves the Root with no children.
            foreach (XmlNode node in message.GetElementsByTagName("CommUnit"))
            {
                // Each unit receives this Root as its parent, so removals further down the tree
                // end up in this class's RemoveComponent.
                Children.Add(new CommunicationUnit(this, node));
            }
        }

        /// <summary>
        /// Remove a component from its parent Composite component.
        /// </summary>
        /// <param name="component">The component to remove.</param>
        public override void RemoveComponent(Component component)
        {
            // This method can also be executed from NetController, so here we make extra sure that the component is locked.
            lock (m_children)
            {
                // remove children
                foreach (Component child in component.ChildrenClone)
                {
                    // Children are removed first, working from ChildrenClone, because removing
                    // from the live collection while enumerating it would throw.
                    component.RemoveComponent(child);
                }

                string key = component.GetKey();

                // A key that is already recorded keeps its first component; Add would throw on a
                // duplicate key.
                if (!oListRemoved.ContainsKey(key))
                {
                    oListRemoved.Add(key, component);
                }

                // Removal from m_children happens inside the lock, after the descendants and the
                // key have been handled.
                m_children.Remove(component);
            }
        }

        #region Debug
        /// <summary>
        /// Get a string representation of the Root.
        /// </summary>
        /// <returns>A string representation.</returns>
        public new string ToString()
        {
            // Declared with new rather than override, so a call through a Component or object
            // reference does not reach this method.
            return "Root";
        }
        #endregion
    }
}
