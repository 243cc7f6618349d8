/*
 * Lot interaction kinds, plot selectors, and plot permission bits whose roles nest inside one
 * another.
 */
namespace ShroudDatabase
{
	public enum LotInteractionType
	{
		None,
		AddDecoration,
		RemoveDecoration,
		AddItemToBag,
		RemoveItemFromBag
	}

	public enum PlotSelector
	{
		Public,
		Basement
	}

	/// <summary>
	/// Kindred (0xE) is Public | Access | ModifyKindredContents, Trustee (0x5E) adds
	/// ModifyTrusteeContents and SetPermissions, and CoOwner (0x7E) adds ModifyOwnerContents; none
	/// of them includes Banned.
	/// </summary>
	[System.Flags]
	public enum PlotUserPermissions
	{
		None = 0,
		Banned = 1,
		Public = 2,
		Access = 4,
		ModifyKindredContents = 8,
		ModifyTrusteeContents = 0x10,
		ModifyOwnerContents = 0x20,
		SetPermissions = 0x40,
		Kindred = 0xE,
		Trustee = 0x5E,
		CoOwner = 0x7E
	}
}
