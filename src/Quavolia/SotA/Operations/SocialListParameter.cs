/*
 * Keys for one social list entry: user id, character name, status, modification time, online
 * state, guild and guild permissions, ack status, presence, RevStatus, RevModTimeTs,
 * RevLastOnlineTs and a note limited to 128. UserId "uid" and CharacterName "cn" match
 * PartyMemberStartingProperties.
 */
namespace Quavolia.SotA.Operations
{
	internal static class SocialListParameter
	{
		public const string UserId = "uid";

		public const string CharacterName = "cn";

		public const string Status = "st";

		public const string ModTimeTs = "mt";

		public const string Online = "ol";

		public const string Guild = "gu";

		public const string GuildPermissions = "gp";

		public const string AckStatus = "ack";

		public const string Presence = "pse";

		public const string RevStatus = "rst";

		public const string RevModTimeTs = "rmt";

		public const string RevLastOnlineTs = "lot";

		public const string Note = "nt";

		public const int MaxNoteLength = 128;
	}
}
