/*
 * Message kinds numbered 0 to 14 in declaration order, with None at 0, so inserting a member
 * before the end renumbers every later kind.
 */
namespace ShroudDatabase
{
	public enum CSMessageKind
	{
		None,
		ServerReceivedUnexpectedData,
		CharacterNameChangedByAdmin,
		GuildNameChangedByAdmin,
		LotDeedExpired,
		VendorConsignmentSold,
		EvictedFromTown,
		CustomerServiceMessage,
		PlayerVendorItemsMovedToStorage,
		RansomGoldReward,
		GuildDescriptionRemovedByAdmin,
		GuildWarTrophyAwarded,
		LotDeedExpiredDueToTaxes,
		BookBanned,
		ItemTextBanned
	}
}
