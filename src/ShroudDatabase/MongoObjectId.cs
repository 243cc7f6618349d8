using MongoDB.Bson;

namespace ShroudDatabase
{
	/// <summary>
	/// An ObjectId read from its 24-hex text; ToString gives the text back.
	/// </summary>
	public struct MongoObjectId
	{
		public ObjectId Id;

		public MongoObjectId( string Id )
		{
			this.Id = new ObjectId( Id );
		}

		public override string ToString()
		{
			return this.Id.ToString();
		}
	}
}
