/*
 * Reasons numbered 0 to 3, with None at 0, which is the enum's default value.
 */
namespace Quavolia.SotA.Operations
{
	public enum PlayerContentChangedByAdminReason
	{
		None,
		Generic,
		PlayerRequest,
		Testing
	}
}
