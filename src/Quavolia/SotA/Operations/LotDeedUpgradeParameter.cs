/*
 * Keys for the starting and the target lot deed archetypes of a deed upgrade.
 */
namespace Quavolia.SotA.Operations
{
	internal static class LotDeedUpgradeParameter
	{
		public const string kStartLotDeedArchetype = "a";

		public const string kUpgradeToLotDeedArchetype = "b";
	}
}
