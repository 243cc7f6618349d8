/*
 * Tests for JSONPropertyBag, a dictionary of JSON properties that parses text, writes itself back
 * with ToString or Serialize, and offers typed getters with their own conversion rules. Parsed
 * numbers become doubles, arrays become ArrayLists and objects become nested bags. Text that fails
 * to parse gives an empty bag instead of an exception. The last tests cover filling a struct,
 * merging one bag into another, unsetting dotted paths and deep cloning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Quavolia.Common.Network;
using Xunit;

namespace Client.Tests
{
    public class JSONPropertyBagTests
    {
        enum Color
        {
            Red,
            Green,
            Blue
        }

        struct Point
        {
            public double x;
            public string name;
        }

        [Fact]
        public void BagIsReadFromJSONAndWrittenBack()
        {
            string text = "{\"s\":\"a\\\"b\\\\c\\n\\u00e9\",\"n\":-1.5e3,\"t\":true,\"z\":null,\"l\":[1,\"x\",[]],\"o\":{\"k\":{}}}";
            JSONPropertyBag bag = new JSONPropertyBag(text);

            Assert.Equal("a\"b\\c\n\u00e9", bag["s"]);
            Assert.Equal(-1500.0, bag["n"]);
            Assert.Equal(true, bag["t"]);
            Assert.True(bag.ContainsKey("z"));
            Assert.Equal(new ArrayList { 1.0, "x", new ArrayList() }, (ArrayList)bag["l"]);
            Assert.IsType<JSONPropertyBag>(bag.GetValueAsJSONPropertyBag("o")["k"]);
            Assert.Equal(text.Replace("\\u00e9", "\u00e9").Replace("-1.5e3", "-1500"), bag.ToString());
            Assert.Equal(text.Replace("\\u00e9", "\u00e9").Replace("-1.5e3", "-1500"), new JSONPropertyBag(bag.ToString()).ToString());
        }

        [Theory]
        [InlineData("{\"a\":}")]
        [InlineData("[1,2]")]
        [InlineData("{\"a\":1} x")]
        [InlineData("{\"a\":1")]
        [InlineData(null)]
        public void BadJSONGivesAnEmptyBag(string text)
        {
            Assert.Empty(new JSONPropertyBag(text));
        }

        [Fact]
        public void EncoderWritesValuesByKind()
        {
            JSONPropertyBag bag = new JSONPropertyBag();
            bag["d"] = 0.1;
            bag["f"] = 0.1f;
            bag["e"] = Color.Blue;
            bag["t"] = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            bag["g"] = Guid.Empty;
            bag["a"] = new[] { 1, 2 };
            bag["m"] = new Dictionary<string, object> { { "k", "v" } };

            // Each kind goes out as text and is read back with the getter for its type. The enum,
            // DateTime and Guid return through their typed getters, the int array through
            // GetValueAsInt32Array, and the dictionary comes back as a nested bag.
            JSONPropertyBag back = new JSONPropertyBag(bag.ToString());
            Assert.Equal(0.1, back["d"]);
            Assert.Equal(0.1f, back.GetValueAsSingle("f"));
            Assert.Equal(Color.Blue, back.GetValueAsEnum<Color>("e"));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), back.GetValueAsDateTime("t"));
            Assert.Equal(Guid.Empty, back.GetValueAsGuid("g"));
            Assert.Equal(new[] { 1, 2 }, back.GetValueAsInt32Array("a"));
            Assert.Equal("v", back.GetValueAsJSONPropertyBag("m")["k"]);

            int length;
            // Serialize reports false when the text does not fit the char array. When it fits, it
            // returns true with the written length, and the 500-char result then equals ToString.
            Assert.False(bag.Serialize(new char[10], out length));
            char[] chars = new char[500];
            Assert.True(bag.Serialize(chars, out length));
            Assert.Equal(bag.ToString(), new string(chars, 0, length));
        }

        [Fact]
        public void TypedGettersFollowTheirRules()
        {
            JSONPropertyBag bag = new JSONPropertyBag("{\"d\":3.9,\"s\":\"12\",\"b\":\"TRUE\",\"n\":1,\"z\":null,\"g\":\"0f8fad5b-d9cb-469f-a165-70867728950e\",\"bad\":\"x\",\"e\":\"Green\",\"local\":\"2020-01-01T10:00:00+02:00\"}");

            // 3.9 becomes 3 as both Int32 and Byte, so the fraction is cut off, not rounded. "12"
            // stored as a string still parses as a number.
            Assert.Equal(3, bag.GetValueAsInt32("d"));
            Assert.Equal(3, bag.GetValueAsByte("d"));
            Assert.Equal(12, bag.GetValueAsInt32("s"));
            Assert.True(bag.GetValueAsBoolean("b"));
            bool flag;
            // Here a number counts as neither a bool nor a string. A JSON null does count as a
            // string, while a missing key does not.
            Assert.False(bag.TryGetValueAsBoolean("n", out flag));
            string text;
            Assert.False(bag.TryGetValueAsString("n", out text));
            Assert.True(bag.TryGetValueAsString("z", out text));
            Assert.False(bag.TryGetValueAsString("missing", out text));
            Guid guid;
            Assert.True(bag.TryGetValueAsGuid("g", out guid));
            Assert.Equal(new Guid("0f8fad5b-d9cb-469f-a165-70867728950e"), guid);
            Assert.False(bag.TryGetValueAsGuid("bad", out guid));
            Assert.False(bag.TryGetValueAsGuid("n", out guid));
            Assert.Equal(Color.Green, bag.GetValueAsEnum<Color>("e"));
            // An enum can be read by name or by number: 1 gives Green, the second member.
            Assert.Equal(Color.Green, bag.GetValueAsEnum<Color>("n"));
            // The +02:00 offset is applied, so 10:00 local becomes 08:00 UTC.
            Assert.Equal(new DateTime(2020, 1, 1, 8, 0, 0, DateTimeKind.Utc), bag.GetValueAsDateTime("local"));
            Assert.Null(bag.GetValueAsJSONPropertyBag("z"));
        }

        [Fact]
        public void TextNumbersReadTheSameOnACommaDecimalLocale()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            try
            {
                // de-DE writes decimals with a comma, so "2.5" reading as 2.5 shows that text
                // numbers parse the same under this culture. The finally puts the old culture back
                // for the tests that follow.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                JSONPropertyBag bag = new JSONPropertyBag("{\"t\":\"2.5\"}");

                Assert.Equal(2.5, bag.GetValueAsNumber("t"));
                Assert.Equal(2.5f, bag.GetValueAsNullableSingle("t"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DeserializeToFillsTheFieldsOfAStruct()
        {
            // Point is a struct passed by value, so the filled fields are read from the value
            // DeserializeTo returns.
            Point point = new JSONPropertyBag("{\"x\":1.5,\"name\":\"a\"}").DeserializeTo(new Point());

            Assert.Equal(1.5, point.x);
            Assert.Equal("a", point.name);
        }

        [Fact]
        public void MergeUnsetAndClone()
        {
            JSONPropertyBag bag = new JSONPropertyBag("{\"a\":{\"b\":{\"x\":1},\"c\":2},\"d\":3,\"e\":4}");
            // The merge goes two levels deep. Under "a", "b" is replaced whole (x is gone, y is
            // new) while "c" stays; the null value removes "d", and the new key "f" is added.
            bag.SetPropertiesWithDepth2(new JSONPropertyBag("{\"a\":{\"b\":{\"y\":2}},\"d\":null,\"f\":5}"));
            Assert.Equal("{\"b\":{\"y\":2},\"c\":2}", bag["a"].ToString());
            Assert.False(bag.ContainsKey("d"));
            Assert.Equal(5.0, bag["f"]);
            // Merging a bag into itself is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => bag.SetPropertiesWithDepth2(bag));

            // The clone is deep: the unsets below change bag but leave copy's nested "a.b" and its
            // "e" alone.
            JSONPropertyBag copy = JSONPropertyBag.DeepClone(bag);
            bag.UnsetProperty("a.b.y");
            // A dotted path that does not exist leaves the bag unchanged, as does "f.g", which
            // runs into a number.
            bag.UnsetProperty("a.missing.z");
            bag.UnsetProperties(new[] { "e", "f.g" });
            Assert.Equal("{\"b\":{},\"c\":2}", bag["a"].ToString());
            // Keys keep their order, with "a" from the start and then "f", added by the merge.
            Assert.Equal(new[] { "a", "f" }, bag.Keys);
            Assert.Equal("{\"y\":2}", copy.GetValueAsJSONPropertyBag("a")["b"].ToString());
            Assert.Equal(4.0, copy["e"]);
        }
    }
}
