/*
 * Abstract base for nodes that can own children; UpdateChild casts a node to this type when it
 * adopts a new child.
 */
namespace telneno.HWMonitor
{
    public abstract class Composite : Component
    {
        #region Constructor

        protected Composite(Composite parent) : base(parent)
        {
        }

        #endregion // Constructor

        #region Property

        #endregion // Property

        #region Method

        #endregion // Method
    }
}
