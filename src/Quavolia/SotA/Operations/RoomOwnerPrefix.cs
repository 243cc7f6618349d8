/*
 * Private owner prefix whose trailing colon is part of the value, so any prefix check must include
 * the colon.
 */
namespace Quavolia.SotA.Operations
{
	internal static class RoomOwnerPrefix
	{
		public const string kPrivate = "Private:";
	}
}
