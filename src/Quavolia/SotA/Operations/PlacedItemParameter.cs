/*
 * Keys for a placed item's position, rotation, parent, placement type, plant growth rate and
 * private item user id, and for its four permission groups. Each short key must stay unique within
 * the class.
 */
namespace Quavolia.SotA.Operations
{
	internal static class PlacedItemParameter
	{
		public const string kPositionKey = "pos";

		public const string kRotationKey = "rot";

		public const string kParentIdKey = "par";

		public const string kPlacementType = "pt";

		public const string kPlantGrowthRate = "gr";

		public const string kPrivateItemUserId = "id";

		public const string kRemoveOrModifyItemPermGroup = "re";

		public const string kContainerPutPermissionsGroup = "cp";

		public const string kContainerTakePermissionsGroup = "ta";

		public const string kPlayerVendorPermGroup = "pv";
	}
}
