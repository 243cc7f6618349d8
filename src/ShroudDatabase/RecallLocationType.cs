/*
 * Recall location kinds: None 0, TownCrier 1 and Lot 2.
 */
namespace ShroudDatabase
{
	public enum RecallLocationType
	{
		None,
		TownCrier,
		Lot
	}
}
