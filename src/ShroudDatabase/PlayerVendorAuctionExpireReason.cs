/*
 * Expiry reasons for a player vendor auction, numbered 0 to 3, with None at 0.
 */
namespace ShroudDatabase
{
	public enum PlayerVendorAuctionExpireReason
	{
		None,
		MoveToStorage,
		VendorPickedUp,
		Banned
	}
}
