/*
 * Left-to-right placement values, where zero means the position is undefined.
 */
namespace telneno.HWMonitor
{
    public enum EHorizontalPosition
    {
	    eUndefined = 0,
	    eLeft = 1,
	    eCenter = 2,
	    eRight = 3,
    }
}
