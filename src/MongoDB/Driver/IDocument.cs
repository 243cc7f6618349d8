using MongoDB.Bson;

namespace MongoDB.Driver
{
    /// <summary>
    /// A document that a MongoCollection stores as JSON.
    /// </summary>
    interface IDocument
    {
        ObjectId Id { get; set; }

        Quavolia.Common.Network.JSONPropertyBag ToJSON();

        IDocument FromJSON(Quavolia.Common.Network.JSONPropertyBag json);
    }
}
