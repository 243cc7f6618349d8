/*
 * Holds a character's id and names and serializes them as one "id,first,last" string, writing null
 * names as empty so the three-part parse still succeeds.
 */
using MongoDB.Bson;

namespace Quavolia.SotA.Operations
{
	public struct CharName : Quavolia.Common.Network.IJSONSerializeHelper
	{
		public ShroudDatabase.MongoObjectId CharacterId;
		public string FirstName;
		public string LastName;
		object Quavolia.Common.Network.IJSONSerializeHelper.CreateJSONSerializableObject()
		{
			return string.Format( "{0},{1},{2}",
				CharacterId, FirstName ?? string.Empty, LastName ?? string.Empty );
		}
	}
}
