/*
 * Two- and three-letter keys for a plot's stored state: house name, owning character and user,
 * access permissions, options, revision, inactivity expiration time, town claim restriction and
 * permitted character, PVP flag, guild lot and guild id.
 */
namespace Quavolia.SotA.Operations
{
	internal static class PlotStateParameter
	{
		public const string HouseName = "hn";

		public const string OwningCharacterName = "ocn";

		public const string OwningUserId = "ou";

		public const string AccessPermissions = "ap";

		public const string Options = "op";

		public const string Revision = "rn";

		public const string InactivityExpirationTime = "ex";

		public const string TownRestrictedClaiming = "tc";

		public const string TownClaimPermissionCharacterName = "tu";

		public const string PVPEnabled = "pv";

		public const string GuildLot = "gl";

		public const string GuildId = "gi";
	}
}
