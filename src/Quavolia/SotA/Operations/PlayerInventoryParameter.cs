/*
 * Of the 8 slots, counting from backpack slot 0, the first 6 are visible, slot 6 holds equipment
 * and slot 7 is temporary storage.
 */
namespace Quavolia.SotA.Operations
{
	internal static class PlayerInventoryParameter
	{
		public const int MaxInventorySlots = 8;

		public const int EquipmentSlot = 6;

		public const int TemporaryStorageSlot = 7;

		public const int VisibleInventorySlots = 6;

		public const int MainBackpackSlot = 0;
	}
}
