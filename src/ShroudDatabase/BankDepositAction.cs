/*
 * Bank deposit sources numbered 0 to 7 in declaration order, with None at 0 as the default.
 */
namespace ShroudDatabase
{
	public enum BankDepositAction
	{
		None,
		Banker,
		MovePlotToStorage,
		VendorSaleProceeds,
		Rewards,
		GuildWarVictory,
		ExpiredPlayerVendorSale,
		VendorPurchaseOrderProceeds
	}
}
