/*
 * Defines the short keys that name each stored property of an inventory item, plus the ItemFlags
 * bit set. The keys are matched by value, so each must stay distinct within
 * InventoryItemParameter, or two properties would collide under one key.
 * EnchantmentEffect_DEPRICATED keeps its own key, "eif", separate from EnchantmentEffects, "ehf".
 */
using System;

namespace Quavolia.SotA.Operations
{
	internal static class InventoryItemParameter
	{
		public const string SecondaryDurability = "hp";

		public const string PrimaryDurability = "php";

		public const string Quantity = "qn";

		public const string ArchetypeName = "an";

		public const string BagId = "bag";

		public const string CraftedBy = "crb";

		public const string ItemFlags = "f";

		public const string BonusEffects = "if";

		public const string EnchantmentEffects = "ehf";

		public const string MasterworkEffects = "mwe";

		public const string EnchantmentEffect_DEPRICATED = "eif";

		public const string SocketEffect = "sif";

		public const string SerializedCraftedByDescriptors = "cbids";

		public const string MysteryBoxData = "mb";

		public const string RedeemableGoldItem = "vsi";

		public const string PrimaryPlayerDyeColor = "dc";

		public const string SecondaryPlayerDyeColor = "spdc";

		public const string CustomBookId = "bkid";

		public const string CustomBookAuthorCharName = "bkan";

		public const string CustomItemTextId = "itid";

		public const string CustomItemTextAuthorCharName = "itan";

		public const string SheetMusicId = "smid";

		public const string SheetMusicAuthorCharName = "sman";

		public const string PlantedItemData = "pd";

		public const string DynamicPlotId = "dp";

		public const string DynamicBasementPlotId = "bp";

		public const string UserInputtedName = "un";

		public const string TrophyOf = "to";

		public const string GuildWarTrophy = "gw";

		public const string SummonedEntityID = "se";

		public const string SummonAssetID = "sa";

		public const string TameCount = "tc";
	}

	/// <summary>
	/// Bit flags combined with OR, so an item that is both NoValue and NoTrade holds 1 | 4 = 5, and
	/// None (0) means no bit is set. Test single bits with HasFlag or a mask rather than with
	/// equality, which fails on combined values.
	/// </summary>
	[Flags]
	public enum ItemFlags
	{
		None = 0,
		NoValue = 1,
		WebReward = 2,
		NoTrade = 4
	}
}
