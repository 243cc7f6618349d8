/*
 * Single-letter keys for the messages list and for the text, for-login and enabled properties.
 */
namespace Quavolia.SotA.Operations
{
	internal static class MessageOfTheDayParameter
	{
		public const string kMessagesPropertyKey = "m";

		public const string kTextPropertyKey = "t";

		public const string kForLoginPropertyKey = "l";

		public const string kEnabledPropertyKey = "e";
	}
}
