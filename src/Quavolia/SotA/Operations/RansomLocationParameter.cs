/*
 * Location keys for a ransom, sharing "a" (id) and "d" (victim name) with RansomInfoParameter.
 */
namespace Quavolia.SotA.Operations
{
	internal static class RansomLocationParameter
	{
		public const string kRansomId = "a";

		public const string kRansomLocation = "b";

		public const string kPartyOrCharacterSource = "pcs";

		public const string kRansomVictimCharacterName = "d";
	}
}
