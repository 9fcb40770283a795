/*
 * Kinds of communication unit, with Unknown set apart at 100.
 */
namespace telneno.HWMonitor
{
	public enum CommunicationUnitType
	{
		None = 0,
		KAI = 1,
		KCU = 2,
		Scorpion = 3,
		GenericAudio = 4,
		Unknown = 100
	}
}
