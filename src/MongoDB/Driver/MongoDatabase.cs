namespace MongoDB.Driver
{
    /// <summary>
    /// The database a collection belongs to; its collections keep their documents in the player
    /// preferences.
    /// </summary>
    class MongoDatabase
    {
    }
}
