/*
 * Tests for MongoCollection, a collection of IDocument objects kept in PlayerPrefs. Each
 * document's JSON sits under "DbObject.name/Content/id" and the list of ids under
 * "DbObject.name/Index". Opening a collection of the same name again reloads its documents through
 * that index. Each test uses a new Guid as the name because PlayerPrefs is static and shared
 * across the whole test run.
 */
using System;
using MongoDB.Bson;
using MongoDB.Driver;
using Quavolia.Common.Network;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    class Note : IDocument
    {
        public ObjectId Id { get; set; }

        public string Text;

        /// <summary>
        /// Only Text is written into the JSON; the Id is not part of the body.
        /// </summary>
        public JSONPropertyBag ToJSON()
        {
            JSONPropertyBag bag = new JSONPropertyBag();
            bag["Text"] = this.Text;
            return bag;
        }

        public IDocument FromJSON(JSONPropertyBag json)
        {
            this.Text = json.GetValueAsString("Text");
            return this;
        }
    }

    public class MongoCollectionTests
    {
        static MongoCollection<Note> Open(string name)
        {
            // Each call makes a new MongoDatabase, so a second Open of the same name sees only
            // what the first left in PlayerPrefs.
            return new MongoCollection<Note>(new MongoDatabase(), name);
        }

        [Fact]
        public void SavedDocumentsAreFoundAndReloadedThroughTheIndex()
        {
            string name = Guid.NewGuid().ToString();
            MongoCollection<Note> notes = Open(name);
            Note first = new Note { Text = "first" };
            Note second = new Note { Text = "second" };
            Assert.Equal(1, notes.Save(first).DocumentsAffected);
            notes.Save(second);
            // Save gave the document, whose Id started empty, a new one.
            Assert.NotEqual(ObjectId.Empty, first.Id);
            first.Text = "changed";
            // Saving first again updates it in place, so the reload finds 2 documents, not 3.
            notes.Save(first);

            MongoCollection<Note> reloaded = Open(name);
            Assert.Equal(2, reloaded.Documents.Count);
            Assert.Equal("changed", reloaded.FindOneById(first.Id).Text);
            Assert.Equal("second", reloaded.FindOneById(second.Id).Text);
            // An id that was never saved gives null.
            Assert.Null(reloaded.FindOneById(ObjectId.GenerateNewId()));
        }

        [Fact]
        public void RemoveTakesOneOrManyAndRewritesTheIndex()
        {
            string name = Guid.NewGuid().ToString();
            MongoCollection<Note> notes = Open(name);
            Note[] all = { new Note { Text = "a" }, new Note { Text = "b" }, new Note { Text = "c" } };
            foreach (Note note in all)
            {
                notes.Save(note);
            }

            Assert.Equal(1, notes.Remove(all[0].Id).DocumentsAffected);
            // Removing an id that is already gone affects 0 documents.
            Assert.Equal(0, notes.Remove(all[0].Id).DocumentsAffected);
            // A list counts each document once: b's repeated id counts as 1 and the already
            // removed a as 0.
            Assert.Equal(1, notes.Remove(new[] { all[1].Id, all[1].Id, all[0].Id }).DocumentsAffected);

            MongoCollection<Note> reloaded = Open(name);
            Assert.Single(reloaded.Documents);
            Assert.Equal("c", reloaded.FindOneById(all[2].Id).Text);
            // The removed document's content key is gone, and GetString answers string.Empty for a
            // missing key.
            Assert.Equal(string.Empty, PlayerPrefs.GetString(string.Format("DbObject.{0}/Content/{1}", name, all[1].Id)));
        }

        [Theory]
        [InlineData("not json")]
        [InlineData("{\"a\": 1}")]
        [InlineData("[\"not an id\"]")]
        public void BadIndexGivesAnEmptyCollection(string index)
        {
            string name = Guid.NewGuid().ToString();
            ObjectId id = ObjectId.GenerateNewId();
            PlayerPrefs.SetString(string.Format("DbObject.{0}/Content/{1}", name, id), "{\"Text\": \"x\"}");
            PlayerPrefs.SetString(string.Format("DbObject.{0}/Index", name), index);

            // Text that is not JSON, an object instead of an array, or an array whose entry is not
            // an id each give an empty collection, even though a content key for a real id exists.
            Assert.Empty(Open(name).Documents);
        }
    }
}
