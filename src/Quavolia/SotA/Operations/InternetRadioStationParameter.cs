/*
 * Two one-letter keys for a radio station's name and URL.
 */
namespace Quavolia.SotA.Operations
{
	internal static class InternetRadioStationParameter
	{
		public const string kStationName = "a";

		public const string kStationURL = "b";
	}
}
