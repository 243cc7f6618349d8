/*
 * A value type recording one vendor transaction, a sale or a refund, with its item, proceeds and
 * buyer, which yields a JSON form and a serialized string.
 */
using Quavolia.Common.Network;
using ShroudDatabase;

namespace Quavolia.SotA.Operations
{
    public struct VendorSoldItem : IJSONSerializeHelper
    {
        public enum eKind
        {
            Sale,
            Refund
        }

        /// <summary>
        /// This is an explicit implementation, so it is reachable only through an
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

        public int VendorId;
        public SceneId SceneId;
        public JSONPropertyBag Item;
        public int Proceeds;
        public string BuyerName;
        public eKind Kind;
    }
}
