/*
 * Keys "a" through "j" for a ransom record's id, status, local-victim flag, victim and claimer
 * names, trophy and regular inventories, value, expiration time and type.
 */
namespace Quavolia.SotA.Operations
{
	internal static class RansomInfoParameter
	{
		public const string kRansomId = "a";

		public const string kRansomStatus = "b";

		public const string kLocalUserIsVictim = "c";

		public const string kRansomVictimCharacterName = "d";

		public const string kRansomClaimerCharacterName = "e";

		public const string kRansomTrophyInventory = "f";

		public const string kRansomInventory = "g";

		public const string kRansomValue = "h";

		public const string kRansomExpirationTime = "i";

		public const string kRansomType = "j";
	}
}
