/*
 * Flag stages Begin 1, Update 2 and Complete 4, with no zero member, so
 * default(MessageSubdivideState) has no name and Begin | Complete is 5.
 */
using System;

namespace Quavolia.SotA.Operations
{
	[Flags]
	public enum MessageSubdivideState
	{
		Begin = 1,
		Update = 2,
		Complete = 4
	}
}
