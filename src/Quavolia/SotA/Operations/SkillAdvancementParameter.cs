/*
 * Keys for a skill's experience, time of last decay and advancement mode.
 */
namespace Quavolia.SotA.Operations
{
	internal static class SkillAdvancementParameter
	{
		public const string Experience = "x";

		public const string TimeOfLastDecay = "t";

		public const string AdvancementMode = "m";
	}
}
