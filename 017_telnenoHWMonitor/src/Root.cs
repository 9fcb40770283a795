/*
 * Builds the top of the component tree from an XML message, adding one CommunicationUnit child for
 * each CommUnit element, and detaches components under the children lock.
 */
using System.Xml;

namespace telneno.HWMonitor
{
    public class Root : Composite
    {
        public Root(XmlDocument message) : base (null)
        {
            foreach (XmlNode node in message.GetElementsByTagName("CommUnit"))
			{
                Children.Add(new CommunicationUnit(this, node));
			}
        }

        public override void RemoveComponent(Component component)
        {
            lock (m_children)
            {
                // The component's own children are removed first, then the component is recorded
                // by key, where the first entry wins on duplicates, and dropped from m_children.
                foreach (Component child in component.ChildrenClone)
				{
                    component.RemoveComponent(child);
				}

                var key = component.GetKey();
                if (!oListRemoved.ContainsKey(key))
                    oListRemoved.Add(key, component);

                m_children.Remove(component);
            }
        }

        public string ToString()
        {
            return "Root";
        }
	}
}
