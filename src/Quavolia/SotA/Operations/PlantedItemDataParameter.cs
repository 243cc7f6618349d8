/*
 * One-letter keys for a planted item's seed archetype, accumulated growth seconds, tool and
 * fertilizer bonuses, watered time percentages, last modification time and variance.
 */
namespace Quavolia.SotA.Operations
{
	internal static class PlantedItemDataParameter
	{
		public const string SeedArchetypeID = "s";

		public const string AccumulatedGrownInSeconds = "g";

		public const string ToolBonus = "b";

		public const string FertilizerBonus = "f";

		public const string WateredTimePercentages = "t";

		public const string LastTimeModified = "m";

		public const string Variance = "v";
	}
}
