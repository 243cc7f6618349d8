/*
 * Trade request answers numbered 0 to 3 in declaration order, with Ok at 0.
 */
namespace Quavolia.SotA.Operations
{
	public enum TradeRequestAnswer
	{
		Ok,
		Declined,
		InCombat,
		AlreadyInATradeWithSomeoneElse
	}
}
