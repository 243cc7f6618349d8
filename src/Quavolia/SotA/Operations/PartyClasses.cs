/*
 * Party invitation answers, two party member keys, the starting-property keys of a member, and a
 * cap of 8 players per party.
 */
namespace Quavolia.SotA.Operations
{
	public enum PartyInvitationAnswer
	{
		Ok = 0,
		Declined = 1
	}

	internal static class PartyMemberParameter
	{
		/// <summary>
		/// Same "rprp" value as PresenceParameter.RoomProperties.
		/// </summary>
		public const string RoomProperties = "rprp";

		public const string OverworldMapLocation = "oml";
	}

	internal static class PartyMemberStartingProperties
	{
		public const string UserId = "uid";

		public const string SocialInfo = "si";

		public const string CharacterName = "cn";

		public const string Permissions = "pe";

		public const string ActorNumber = "an";
	}

	public static class PartyParameter
	{
		public const int MaxPlayers = 8;
	}
}
