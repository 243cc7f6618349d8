/*
 * Storage limits. The stack cap, 32767, equals short.MaxValue, and kMaxPrice, 1073741823, is 2^30
 * − 1, so two maximal prices sum to 2147483646 without overflowing an int.
 */
namespace Quavolia.SotA.Operations
{
	internal static class StorageParameter
	{
		public const int kMaxStackCount = 32767;

		public const int kMaxUploadSize = 256;

		public const int kMaxSubBagsPerTransaction = 16;

		public const int kMaxPrice = 1073741823;

		public const int kMaxItemsPerBag = 51200;

		public const int kMinUserInputtedItemNameLength = 3;

		public const int kMaxUserInputtedItemNameLength = 30;
	}
}
