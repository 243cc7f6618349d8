/*
 * A value type describing one vendor listing that hands out a JSON form and prints itself in
 * serialized form.
 */
using System;
using Quavolia.Common.Network;
using ShroudDatabase;

namespace Quavolia.SotA.Operations
{
    public struct VendorShelfItem : IJSONSerializeHelper
    {
        /// <summary>
        /// This is an explicit implementation, so it is callable only through an
        /// IJSONSerializeHelper reference.
        /// </summary>
        object IJSONSerializeHelper.CreateJSONSerializableObject()
        {
            return this.ToJSON();
        }

        public override string ToString()
        {
            return this.Serialize();
        }

        public MongoObjectId Id;
        public JSONPropertyBag Item;
        public int Price;
        public CharName ListingCharName;
        public TimeSpan TimeRemaining;
    }
}
