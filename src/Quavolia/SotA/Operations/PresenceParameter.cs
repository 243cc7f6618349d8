/*
 * Room properties key "rprp", the same value that PartyMemberParameter.RoomProperties uses.
 */
namespace Quavolia.SotA.Operations
{
	internal static class PresenceParameter
	{
		public const string RoomProperties = "rprp";
	}
}
