/*
 * Online (3) includes the Location bit, 1, plus bit 2, which has no name of its own.
 */
namespace ShroudDatabase
{
	[System.Flags]
	public enum PresenceBlockingFlags
	{
		None = 0,
		Location = 1,
		Online = 3
	}
}
