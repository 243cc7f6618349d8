namespace MongoDB.Driver
{
    /// <summary>
    /// The count of documents a write affected.
    /// </summary>
    class WriteConcernResult
    {
        public WriteConcernResult(int DocumentsAffected)
        {
            this.DocumentsAffected = DocumentsAffected;
        }

        public int DocumentsAffected
        {
            get;
            private set;
        }
    }
}
