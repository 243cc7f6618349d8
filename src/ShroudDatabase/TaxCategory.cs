/*
 * Tax tiers from None 0 through City 4, in declaration order.
 */
namespace ShroudDatabase
{
	public enum TaxCategory
	{
		None,
		Row,
		Village,
		Town,
		City
	}
}
