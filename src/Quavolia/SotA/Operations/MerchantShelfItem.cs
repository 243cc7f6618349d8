/*
 * Carries one merchant shelf entry and serializes it as six comma-separated fields: id, archetype,
 * purchase price, item value, quantity and hit points.
 */
using MongoDB.Bson;

namespace Quavolia.SotA.Operations
{
	public struct MerchantShelfItem : Quavolia.Common.Network.IJSONSerializeHelper
	{
		public int Id;
		public string Archetype;
		public int PurchasePrice;
		public int ItemValue;
		public int Quantity;
		public int HitPoints;
		object Quavolia.Common.Network.IJSONSerializeHelper.CreateJSONSerializableObject()
		{
			return string.Format( "{0},{1},{2},{3},{4},{5}", Id, Archetype, PurchasePrice, ItemValue, Quantity, HitPoints );
		}
	}
}
