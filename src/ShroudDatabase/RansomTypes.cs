/*
 * Ransom status values 0 to 6, from Created to ResolvedTimeExpired, and ransom type Kill 0 or
 * Theft 1.
 */
namespace ShroudDatabase
{
	public enum RansomStatus
	{
		Created,
		Claimed,
		ResolvedNotClaimed,
		ResolvedGaveUpItems,
		ResolvedPaidGold,
		ResolvedClearedClaim,
		ResolvedTimeExpired
	}

	public enum RansomType
	{
		Kill,
		Theft
	}
}
