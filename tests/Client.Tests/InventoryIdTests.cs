/*
 * Tests for InventoryId, a 24-hex-digit id that wraps a MongoDB ObjectId. They check how new ids
 * are built, that ids stay unique when two threads make them at once, and how equality and the
 * conversions treat its ObjectId and text forms.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MongoDB.Bson;
using Quavolia.SotA.Operations;
using Xunit;

namespace Client.Tests
{
    public class InventoryIdTests
    {
        [Fact]
        public void NewIdsHoldTimeMachineAndCounter()
        {
            InventoryId first = InventoryId.GenerateNewId();
            InventoryId second = InventoryId.GenerateNewId();

            Assert.Matches("^[0-9a-f]{24}$", first.Id);
            Assert.NotEqual(first, second);
            // The first 8 hex digits are Unix seconds, expected within 5 s of now. The middle 8
            // are the same for both ids, and the last 8 count up by one per id.
            uint seconds = Convert.ToUInt32(first.Id.Substring(0, 8), 16);
            Assert.InRange(DateTimeOffset.UtcNow.ToUnixTimeSeconds() - seconds, 0, 5);
            Assert.Equal(first.Id.Substring(8, 8), second.Id.Substring(8, 8));
            Assert.Equal(Convert.ToUInt32(first.Id.Substring(16), 16) + 1, Convert.ToUInt32(second.Id.Substring(16), 16));
        }

        [Fact]
        public void IdsMadeOnTwoThreadsAtOnceAreAllDifferent()
        {
            Task<string[]>[] makers = Enumerable.Range(0, 2).Select(_ => Task.Run(() =>
                Enumerable.Range(0, 100000).Select(i => InventoryId.GenerateNewId().Id).ToArray())).ToArray();

            // Two tasks make 100000 ids each at the same time; 200000 distinct strings means no id
            // was handed out twice.
            Assert.Equal(200000, new HashSet<string>(makers.SelectMany(t => t.Result)).Count);
        }

        [Fact]
        public void EqualityTextAndObjectIdForms()
        {
            ObjectId objectId = ObjectId.GenerateNewId();
            InventoryId id = new InventoryId(objectId);

            Assert.True(id == new InventoryId(objectId.ToString()));
            Assert.True(default(InventoryId) == InventoryId.Empty);
            Assert.Equal("000000000000000000000000", default(InventoryId).ToString());
            Assert.Equal(objectId, (ObjectId)id);
            Assert.Equal(objectId.ToString(), (string)id);
            // Equality holds only between InventoryIds, so the same id given as a plain string is
            // not equal. Ids built from the ObjectId and from its text are equal and hash alike.
            Assert.False(id.Equals(objectId.ToString()));
            Assert.Equal(id.GetHashCode(), new InventoryId(objectId.ToString()).GetHashCode());
        }
    }
}
