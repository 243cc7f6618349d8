/*
 * Vendor rules version 0 and a minimum listing price of 1, so a price of 0 falls below the
 * minimum.
 */
namespace Quavolia.SotA.Operations
{
	internal static class PlayerVendorParameter
	{
		public const int kRulesVersion = 0;

		public const int kMinimumListingPrice = 1;
	}
}
