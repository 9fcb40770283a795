/*
 * Front-to-back placement values, where zero means the position is undefined.
 */
namespace telneno.HWMonitor
{
    public enum EVerticalPosition
	{
		eUndefined = 0,
		eFront = 1,
		eCenter = 2,
		eBack = 3,
    }
}
