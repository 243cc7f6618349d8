/*
 * Join modes with implicit values 0 to 2: FillRoom, SerialMatching and RandomMatching.
 */
namespace Quavolia.SotA.Operations
{
	public enum JoinRandomType
	{
		FillRoom,
		SerialMatching,
		RandomMatching
	}
}
