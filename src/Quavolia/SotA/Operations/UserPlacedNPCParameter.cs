/*
 * Fixed scene name "UserPlacedNPCs" for user-placed NPC data.
 */
namespace Quavolia.SotA.Operations
{
	public static class UserPlacedNPCParameter
	{
		public const string SceneNameForUserPlacedNPCData = "UserPlacedNPCs";
	}
}
