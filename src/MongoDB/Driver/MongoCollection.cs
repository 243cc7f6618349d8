/*
 * Keeps one collection of JSON documents in Unity PlayerPrefs, with a copy held in memory. The
 * constructor reads a JSON array of id strings from the collection's index key, then loads the
 * content key for each listed id into the documents dictionary. Save and both Remove overloads
 * change the dictionary first, then write or delete the content key, then rewrite the index from
 * the dictionary's current keys. The generic subclass turns a stored property bag back into a
 * typed document when it is looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using UnityEngine;


namespace MongoDB.Driver
{
    /// <summary>
    /// Stores the documents of one collection in the local player preferences,
    /// together with an index of their ids.
    /// </summary>
    class MongoCollection
    {
        public MongoCollection(MongoDatabase Database, string CollectionName)
        {
            database = Database;
            collectionName = CollectionName;
            // The index has to be read first because only the ids listed in it are loaded; an
            // unreadable index gives an empty collection.
            HashSet<ObjectId> hashIndex = ReadIndex(CollectionName);
            documents = LoadDocuments(CollectionName, hashIndex);
        }

        protected readonly MongoDatabase database;
        protected readonly string collectionName;
        /// <summary>
        /// Keyed by document id. It holds only documents whose stored content was non-empty and
        /// parsed, so it can be smaller than the stored index.
        /// </summary>
        protected readonly Dictionary<ObjectId, Quavolia.Common.Network.JSONPropertyBag> documents;

        public Dictionary<ObjectId, Quavolia.Common.Network.JSONPropertyBag> Documents
        {
            get { return documents; }
        }

        private static Dictionary<ObjectId, Quavolia.Common.Network.JSONPropertyBag> LoadDocuments(string CollectionName, HashSet<ObjectId> HashIndex)
        {
            // The index count is an upper bound on the size. Ids with empty content are skipped,
            // and a parse failure is logged and skipped, so one bad entry does not stop the others
            // from loading.
            Dictionary<ObjectId, Quavolia.Common.Network.JSONPropertyBag> outputDocuments = new Dictionary<ObjectId, Quavolia.Common.Network.JSONPropertyBag>(HashIndex.Count);
            foreach (ObjectId objectId in HashIndex)
            {
                try
                {
                    string strJson = PlayerPrefs.GetString(GetContentStorageKey(CollectionName, objectId));
                    if (!string.IsNullOrEmpty(strJson))
                    {
                        Quavolia.Common.Network.JSONPropertyBag json = new Quavolia.Common.Network.JSONPropertyBag(strJson);
                        outputDocuments.Add(objectId, json);
                    }
                }
                catch (Exception e)
                {
                    PortDebug.LogException(e);
                }
            }
            return outputDocuments;
        }

        /// <summary>
        /// For collection "Items" this gives "DbObject.Items/Content/" followed by the id's string
        /// form; GetIndexStorageKey gives "DbObject.Items/Index".
        /// </summary>
        private static string GetContentStorageKey(string CollectionName, ObjectId Id)
        {
            return string.Format("DbObject.{0}/Content/{1}", CollectionName, Id);
        }


        private static string GetIndexStorageKey(string CollectionName)
        {
            return string.Format("DbObject.{0}/Index", CollectionName);
        }


        /// <summary>
        /// Returns the stored id set. It returns an empty set when the key is missing or empty,
        /// when it decodes to null, or when decoding throws, for example because an element is not
        /// a string or not a valid id.
        /// </summary>
        protected static HashSet<ObjectId> ReadIndex(string CollectionName)
        {
            HashSet<ObjectId> returnValue = null;
            try
            {
                string strJson = PlayerPrefs.GetString(GetIndexStorageKey(CollectionName));
                if (!string.IsNullOrEmpty(strJson))
                {
                    System.Collections.IEnumerable enumerable = (System.Collections.IEnumerable)Quavolia.Common.Network.MiniJSON.jsonDecode(strJson);
                    if (enumerable != null)
                    {
                        return new HashSet<ObjectId>(from s in enumerable.Cast<string>()
                               select new ObjectId(s));
                    }
                }
            }
            catch (Exception e)
            {
                PortDebug.LogException(e);
            }
            finally
            {
                if (returnValue == null)
                {
                    returnValue = new HashSet<ObjectId>();
                }
            }
            return returnValue;
        }

        public WriteConcernResult Save(MongoDB.Driver.IDocument doc)
        {
            // An empty id gets a new id and the index is rewritten. An id already in memory leaves
            // the index as it is. Any other id is new to the index, so the index is rewritten.
            bool updateIndex = true;
            if (doc.Id == ObjectId.Empty)
            {
                doc.Id = ObjectId.GenerateNewId();
            }
            else if (documents.ContainsKey(doc.Id))
            {
                updateIndex = false;
            }

            Quavolia.Common.Network.JSONPropertyBag json = doc.ToJSON();
            // The in-memory copy is replaced first, and then the content key is overwritten with
            // the same JSON text.
            documents[doc.Id] = json;

            PlayerPrefs.SetString(GetContentStorageKey(collectionName, doc.Id), json.ToString());
            if (updateIndex)
            {
                // The index is rebuilt from the keys in memory, so ids whose content failed to
                // load are left out of the rewritten index.
                string strJSON = Quavolia.Common.Network.MiniJSON.jsonEncode(documents.Keys);
                PlayerPrefs.SetString(GetIndexStorageKey(collectionName), strJSON);
            }
            // Always reports one document written.
            return new WriteConcernResult(1);
        }

        public WriteConcernResult Remove(ObjectId Id)
        {
            int numRemoved = 0;
            // Only an id held in memory is deleted. An unknown id leaves storage untouched and
            // reports zero.
            if (documents.Remove(Id))
            {
                PlayerPrefs.DeleteKey(GetContentStorageKey(this.collectionName, Id));
                string strJSON = Quavolia.Common.Network.MiniJSON.jsonEncode(documents.Keys);
                PlayerPrefs.SetString(GetIndexStorageKey(collectionName), strJSON);
                numRemoved++;
            }
            return new WriteConcernResult(numRemoved);
        }

        public WriteConcernResult Remove(IEnumerable<ObjectId> Ids)
        {
            bool update = false;
            int numRemoved = 0;
            // ToArray takes a snapshot of the ids first, so passing the Documents keys themselves
            // does not modify the dictionary while it is being enumerated. A duplicate id is
            // removed and counted only once.
            foreach (ObjectId id in Ids.ToArray<ObjectId>())
            {
                if (documents.Remove(id))
                {
                    PlayerPrefs.DeleteKey(GetContentStorageKey(this.collectionName, id));
                    update = true;
                    numRemoved++;
                }
            }
            // The index is written once, after the loop, and only if something was removed.
            if (update)
            {
                string strJSON = Quavolia.Common.Network.MiniJSON.jsonEncode(documents.Keys);
                PlayerPrefs.SetString(GetIndexStorageKey(collectionName), strJSON);
            }
            return new WriteConcernResult(numRemoved);
        }
    }

    class MongoCollection<TDocument> : MongoCollection
        where TDocument : IDocument, new()
    {
        public MongoCollection(MongoDatabase Database, string CollectionName) : base(Database, CollectionName)
        {

        }

        /// <summary>
        /// Returns default(TDocument), which is null for reference types, when the id is not in
        /// memory or when FromJSON or the cast throws; the exception is logged.
        /// </summary>
        public TDocument FindOneById(ObjectId Id)
        {
            Quavolia.Common.Network.JSONPropertyBag doc;
            if (this.documents.TryGetValue(Id, out doc))
            {
                try
                {
                    TDocument t = new TDocument();
                    IDocument idoc = t.FromJSON(doc);
                    return (TDocument)idoc;
                }
                catch (Exception e)
                {
                    PortDebug.LogException(e);
                }
            }
            return default(TDocument);
        }
    }
}
