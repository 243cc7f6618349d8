/*
 * Caps compressed text song data at 65536, which is 2^16.
 */
namespace Quavolia.SotA.Operations
{
	public static class TextSongParameter
	{
		public const int MaxCompressedDataSize = 65536;
	}
}
