/*
 * Guild invitation and war invitation answers, each fixing Ok at 0 and Declined at 1 explicitly,
 * plus a guild description length limit of 300 and short storage and trophy keys.
 */
namespace Quavolia.SotA.Operations
{
	public enum GuildInvitationAnswer
	{
		Ok = 0,
		Declined = 1
	}

	public static class GuildParameter
	{
		public const int MaxGuildDescriptionLength = 300;
	}

	public enum GuildWarInvitationAnswer
	{
		Ok = 0,
		Declined = 1
	}

	internal static class GuildWarParameter
	{
		public const string BankStorageLocation = "gw";
	}

	internal static class GuildWarTrophyParameter
	{
		public const string GuildWarDescriptionKey = "w";

		public const string DateKey = "d";
	}
}
