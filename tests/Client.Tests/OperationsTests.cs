/*
 * Checks that CharName and several shop and stat records turn into text and back through
 * JSONPropertyBag. CharName is written as one quoted, comma-joined string of id, first name and
 * last name, and it is read back by splitting that string. The other records give their JSON from
 * ToString, and a VendorShelfItem's JSON is parsed back to check its nested bag, its TimeSpan and
 * its unset CharName.
 */
using System;
using MongoDB.Bson;
using Quavolia.Common.Network;
using Quavolia.SotA.Operations;
using ShroudDatabase;
using Xunit;

namespace Client.Tests
{
    public class OperationsTests
    {
        /// <summary>
        /// A 24-character hex string, the text form MongoObjectId gives back in these asserts.
        /// </summary>
        const string Id = "0123456789abcdef01234567";

        [Fact]
        public void CharNamesAreWrittenAsTextAndReadBack()
        {
            CharName name = new CharName { CharacterId = new MongoObjectId(Id), FirstName = "Ann", LastName = null };
            // The null LastName is written as an empty third field, so the text still holds all
            // three comma-separated fields.
            Assert.Equal("\"0123456789abcdef01234567,Ann,\"", name.Serialize());

            JSONPropertyBag bag = new JSONPropertyBag();
            bag["one"] = name;
            bag["many"] = new[] { name, new CharName { CharacterId = new MongoObjectId(Id), FirstName = "B", LastName = "C" } };
            bag["bad"] = "only,two";
            // Parsing bag.ToString() makes every value go through its text form instead of handing
            // back the same objects.
            JSONPropertyBag back = new JSONPropertyBag(bag.ToString());

            CharName one;
            Assert.True(back.TryGetValueAsCharName("one", out one));
            Assert.Equal(Id, one.CharacterId.ToString());
            Assert.Equal("Ann", one.FirstName);
            // The null last name comes back as an empty string, because the text form has no way
            // to mark null.
            Assert.Equal(string.Empty, one.LastName);
            CharName[] many = back.GetValueAsCharNameArray("many");
            Assert.Equal(new[] { "Ann", "B" }, new[] { many[0].FirstName, many[1].FirstName });
            Assert.Equal("C", many[1].LastName);
            // "only,two" has two fields instead of three, so the lookup reports false rather than
            // throwing.
            Assert.False(back.TryGetValueAsCharName("bad", out one));
            // A missing key does not throw; the test expects a CharName whose FirstName is null.
            Assert.Null(back.GetValueAsCharName("missing").FirstName);
        }

        [Fact]
        public void RecordsToStringGiveTheirJSON()
        {
            // UserStatId.Test3 is written as its number, 6, and not as its name.
            Assert.Equal("{\"Id\":6,\"Value\":-3}", new UserStat { Id = UserStatId.Test3, Value = -3 }.ToString());
            // The six fields are comma-joined in a fixed order inside one JSON string.
            Assert.Equal("\"5,Sword,10,20,1,99\"", new MerchantShelfItem { Id = 5, Archetype = "Sword", PurchasePrice = 10, ItemValue = 20, Quantity = 1, HitPoints = 99 }.Serialize());

            JSONPropertyBag item = new JSONPropertyBag("{\"a\":1}");
            VendorShelfItem shelf = new VendorShelfItem { Id = new MongoObjectId(Id), Item = item, Price = 4, TimeRemaining = TimeSpan.FromMinutes(90) };
            JSONPropertyBag shelfBack = new JSONPropertyBag(shelf.ToString());
            Assert.Equal(Id, shelfBack["Id"]);
            // Numbers read from parsed JSON come back as double, so the nested 1 compares as 1.0.
            Assert.Equal(1.0, shelfBack.GetValueAsJSONPropertyBag("Item")["a"]);
            Assert.Equal(TimeSpan.FromMinutes(90), shelfBack.GetValueAsTimeSpan("TimeRemaining"));
            // ListingCharName was never set, yet it is still written: a zero id followed by two
            // empty name fields.
            Assert.Equal("000000000000000000000000,,", shelfBack["ListingCharName"]);

            VendorSoldItem sold = new VendorSoldItem { VendorId = 2, SceneId = new SceneId(77), Item = item, Proceeds = 9, BuyerName = "Bo", Kind = VendorSoldItem.eKind.Refund };
            // SceneId is written as its bare number, the enum Kind as 1, and Item inline as a
            // nested object.
            Assert.Equal("{\"VendorId\":2,\"SceneId\":77,\"Item\":{\"a\":1},\"Proceeds\":9,\"BuyerName\":\"Bo\",\"Kind\":1}", sold.ToString());
        }
    }
}
