/*
 * Single-letter keys for the messages, name and URL properties of an internet URL listing.
 */
namespace Quavolia.SotA.Operations
{
	internal static class InternetURLsParameter
	{
		public const string kMessagesPropertyKey = "i";

		public const string kNamePropertyKey = "n";

		public const string kURLPropertyKey = "u";
	}
}
