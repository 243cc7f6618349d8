using Quavolia.Common.Network;

namespace ShroudDatabase
{
	/// <summary>
	/// A scene's integer id, written to JSON as its number.
	/// </summary>
	public struct SceneId : IJSONSerializeHelper
	{
		public int Id;

		public SceneId( int Id )
		{
			this.Id = Id;
		}

		object IJSONSerializeHelper.CreateJSONSerializableObject()
		{
			return this.Id;
		}
	}
}
