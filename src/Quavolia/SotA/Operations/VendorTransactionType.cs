/*
 * Vendor transaction kinds: FulfillPurchaseOrder is 0 and PurchaseShelfItem is 1.
 */
namespace Quavolia.SotA.Operations
{
	public enum VendorTransactionType
	{
		FulfillPurchaseOrder,
		PurchaseShelfItem
	}
}
