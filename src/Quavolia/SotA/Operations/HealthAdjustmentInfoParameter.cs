/*
 * Keys for the fields of one health adjustment record: single letters "a" through "l", "n" for the
 * source actor id, and "spc" for the source party or character, plus a maximum animation state
 * length of 32. Each key must stay distinct within the class, or two fields would share one key.
 */
namespace Quavolia.SotA.Operations
{
	internal static class HealthAdjustmentInfoParameter
	{
		public const int kMaxAnimationStateLength = 32;

		public const string kAmountKey = "a";

		public const string kDamageFlagsKey = "b";

		public const string kDamageLocationKey = "c";

		public const string kDamageTypeKey = "d";

		public const string kHitAnimationStateKey = "e";

		public const string kHitTypeKey = "f";

		public const string kIsDOTKey = "g";

		public const string kRuneIdKey = "h";

		public const string kShowCombatTextKey = "i";

		public const string kSourceKey = "j";

		public const string kTargetKey = "k";

		public const string kWeaponVelocityKey = "l";

		public const string kSourcePartyOrCharacterKey = "spc";

		public const string kSourceActorIdKey = "n";
	}
}
