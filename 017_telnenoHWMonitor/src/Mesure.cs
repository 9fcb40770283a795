using System.Xml;

namespace telneno.HWMonitor
{
    /// <summary>
    /// Base for typed measurements; it adds no state to Field.
    /// </summary>
    public class Mesure : Field
    {
        /// <summary>
        /// Initialisation d'un objet mesure.
        /// </summary>
        public Mesure(XmlNode message, Component oParent)
            : base(message, oParent)
        {
        }
    }
}
