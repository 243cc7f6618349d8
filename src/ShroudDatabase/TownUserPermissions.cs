/*
 * Resident shares value 1 with Claim, so Enum.GetName may return either name; Steward (0xF) sets
 * the four bits below Banned.
 */
namespace ShroudDatabase
{
	[System.Flags]
	public enum TownUserPermissions
	{
		None = 0,
		Claim = 1,
		ModifyClaimRestrictions = 2,
		SetPermissions = 4,
		Evict = 8,
		Banned = 0x10,
		Resident = 1,
		Steward = 0xF
	}
}
