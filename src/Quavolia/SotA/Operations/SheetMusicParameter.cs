/*
 * Limits of 32 for titles, 8000 for content and 20 for music descriptions.
 */
namespace Quavolia.SotA.Operations
{
	internal static class SheetMusicParameter
	{
		public const int kMaxTitleLength = 32;

		public const int kMaxContentLength = 8000;

		public const int kMaxMusicDescriptionsLength = 20;
	}
}
