/*
 * Kinds of change a component reports: added, removed or status updated.
 */
namespace telneno.HWMonitor
{
	public enum ComponentEvent
	{
		ADD,
        REMOVE,
        STATUS_UPDATED
    }
}
