/*
 * Keys for a stored flag's NPC name, flag, flag value, time, journal entry marker and flag type.
 */
namespace Quavolia.SotA.Operations
{
	internal static class StoredFlagParameter
	{
		public const string kNPCNameKey = "n";

		public const string kFlagKey = "f";

		public const string kFlagValKey = "v";

		public const string kTimeKey = "t";

		public const string kIsJournalEntryKey = "i";

		public const string kStoredFlagType = "ft";
	}
}
