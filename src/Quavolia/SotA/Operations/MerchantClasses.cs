/*
 * Caps merchant shelves at 300 items and numbers Refund as 0 and Purchase as 1.
 */
namespace Quavolia.SotA.Operations
{
	public static class MerchantParameter
	{
		public const int kMaxShelfItems = 300;
	}

	public enum MerchantTransactionType
	{
		Refund,
		Purchase
	}
}
