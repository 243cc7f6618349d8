/*
 * Keys for a town state's is-town marker and its owner's character name.
 */
namespace Quavolia.SotA.Operations
{
	internal static class TownStateParameter
	{
		public const string IsTown = "it";

		public const string TownOwnerCharacterName = "to";
	}
}
