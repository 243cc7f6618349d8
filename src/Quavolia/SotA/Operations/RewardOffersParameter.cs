/*
 * Reward bank storage location key "Rw", which plain string equality compares case-sensitively.
 */
namespace Quavolia.SotA.Operations
{
	internal static class RewardOffersParameter
	{
		public const string kRewardBankStorageLocation = "Rw";
	}
}
