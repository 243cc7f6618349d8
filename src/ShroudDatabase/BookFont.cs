/*
 * Book fonts, where Default has value 0 and so equals default(BookFont).
 */
namespace ShroudDatabase
{
	public enum BookFont
	{
		Default,
		Runic
	}
}
