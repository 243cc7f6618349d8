/*
 * Keys "t", "s" and "p" for a recall location's type, scene and plot, plus a fixed spawn point
 * name.
 */
namespace Quavolia.SotA.Operations
{
	internal static class RecallLocationParameter
	{
		public const string kTownCrierSpawnPointName = "PlayerSpawnLocation_TownCrier";

		public const string LocationType = "t";

		public const string SceneId = "s";

		public const string PlotId = "p";
	}
}
