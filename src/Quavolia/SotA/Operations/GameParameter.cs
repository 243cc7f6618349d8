/*
 * Holds the string keys that name game and room properties, as compile-time constants inlined at
 * each use. Code matches these keys on their string values, not their constant names, and several
 * differ from their names: RoomName is "GameId", SceneChecksum is "ChkSum" and IsHellBanned is
 * "Hell". Changing a value changes the key that every user of the constant writes or looks up.
 */
namespace Quavolia.SotA.Operations
{
	internal static class GameParameter
	{
		public const string MaxPlayers = "MaxPlayers";

		public const string IsVisible = "IsVisible";

		public const string IsOpen = "IsOpen";

		public const string PlayerCount = "PlayerCount";

		public const string Removed = "Removed";

		public const string PropsListedInLobby = "PropsListedInLobby";

		public const string CleanupCacheOnLeave = "CleanupCacheOnLeave";

		public const string SceneId = "SceneId";

		public const string ParentPlot = "ParentPlot";

		public const string Owner = "Owner";

		public const string Loading = "Loading";

		public const string SceneChecksum = "ChkSum";

		public const string BuildNum = "Build";

		public const string RoomName = "GameId";

		public const string IsHellBanned = "Hell";

		public const string IgnorePerformance = "IgnorePerf";

		public const string TimeScale_DEBUG = "TimeScale";

		public const string WeatherTypeOverride = "WTO";

		public const string WindTypeOverride = "WITO";

		public const string OfflineLastPlayerId = "OffLineLastPlayerId";
	}
}
