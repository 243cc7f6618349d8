using System;
using ShroudDatabase;
using MongoDB.Bson;
using Quavolia.Common;
using Quavolia.Common.Network;

namespace Quavolia.SotA.Operations
{
	/// <summary>
	/// Encapsulates the details of a single adjustment to a character.
	/// </summary>
	public struct UserStat : IJSONSerializeHelper
	{
		/// <summary>
		/// The identifier of the stat
		/// </summary>
		public UserStatId Id;
		/// <summary>
		/// The amount of the adjustment
		/// </summary>
		public int Value;
        /// <summary>
        /// Unlike CharName and MerchantShelfItem, this is sent as a JSON object made by ToJSON
        /// rather than as a comma-joined string.
        /// </summary>
        Object IJSONSerializeHelper.CreateJSONSerializableObject()
        {
            return this.ToJSON();
        }  
        /// <summary>
        /// ToString returns the serialized form, not a readable label.
        /// </summary>
        public override string ToString()
        {
            return this.Serialize();
        }
    }
}
