namespace Quavolia.Common.Network
{
	/// <summary>
	/// A type that MiniJSON.jsonEncode writes as the object CreateJSONSerializableObject returns.
	/// </summary>
	public interface IJSONSerializeHelper
	{
		object CreateJSONSerializableObject();
	}

	public static class IJSONSerializeHelperExt
	{
		/// <summary>
		/// A bag of the public fields and properties of the value, read as they are; it does not
		/// call CreateJSONSerializableObject, so that method may itself return ToJSON().
		/// </summary>
		public static JSONPropertyBag ToJSON(this IJSONSerializeHelper Owner)
		{
			return JSONPropertyBag.ConvertFrom(Owner);
		}

		/// <summary>
		/// The JSON text of the value, as MiniJSON.jsonEncode writes it.
		/// </summary>
		public static string Serialize(this IJSONSerializeHelper Owner)
		{
			return MiniJSON.jsonEncode(Owner);
		}
	}
}
