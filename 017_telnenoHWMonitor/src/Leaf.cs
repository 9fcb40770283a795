/*
 * Abstract base for end nodes of the tree; it adds nothing to Component and only passes the parent
 * through.
 */
namespace telneno.HWMonitor
{
    public abstract class Leaf : Component
    {
        #region Constructor

        protected Leaf(Composite parent) : base(parent)
        {
        }

        #endregion // Constructor

        #region Property

        #endregion // Property

        #region Method

        #endregion // Method
    }
}
