/*
 * Keys "i" and "a" for a linked equipment entry's item id and archetype asset name.
 */
namespace Quavolia.SotA.Operations
{
	internal static class LinkedEquipmentParameter
	{
		public const string kItemIdKey = "i";

		public const string kArchetypeAssetNameKey = "a";
	}
}
