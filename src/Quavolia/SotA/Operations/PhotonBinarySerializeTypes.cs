/*
 * Byte-backed values 0 to 4, so every member fits in a single byte.
 */
namespace Quavolia.SotA.Operations
{
	public enum PhotonBinarySerializeTypes : byte
	{
		None,
		DataBuffer,
		PlotId,
		MongoObjectId,
		InventoryId
	}
}
