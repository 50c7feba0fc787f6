/*
 * Tests the dotted-path helpers over trees of string-keyed maps and object lists that come from
 * JSON parsing. They cover reading with Get (which throws DataError), Opt (which gives a default)
 * and Has, conversion of values on read, writing with Set, Del and GetOSD, building with Obj and
 * Arr, deep Clone, ApplyDelta, and JSON round trips. Each test starts from a new parse of
 * TREE_JSON made by Tree(), so changes made in one test never reach another. A path segment is a
 * map key, or a zero-based index where the node is a list. The helpers are called both as static
 * Data methods and as extensions on the tree.
 */
using System.Collections.Generic;
using gs.data;
using gs.log;
using Xunit;

namespace Kitty.Tests.Gs
{
    public class DataTests
    {
        /// <summary>
        /// The fixture holds nested maps under "world" and four JSON kinds under "account"
        /// (integer, fraction, boolean, text). It also has a map of integers under "counts" and a
        /// list of maps under "orders", so every path and conversion case has a node to reach.
        /// </summary>
        private const string TREE_JSON =
            "{\"world\":{\"worlds\":{\"default\":{\"assetid\":\"farm\",\"sectorids\":[\"s1\",\"s2\"]}}}," +
            "\"account\":{\"level\":3,\"xp\":12.5,\"vip\":true,\"loglevel\":\"warning\"}," +
            "\"counts\":{\"eggs\":4,\"milk\":7}," +
            "\"orders\":[{\"id\":\"o1\"},{\"id\":\"o2\"}]}";

        /// <summary>
        /// Each call parses again and returns a separate tree, so a test can change its tree
        /// freely.
        /// </summary>
        private static Dictionary<string, object> Tree()
        {
            return JSON.Parse<Dictionary<string, object>>(TREE_JSON);
        }

        /// <summary>
        /// "sectorids.1" and "orders.1" index into a list from zero, so they pick the second items,
        /// "s2" and "o2".
        /// </summary>
        [Theory]
        [InlineData("world.worlds.default.assetid", "farm")]
        [InlineData("world.worlds.default.sectorids.1", "s2")]
        [InlineData("orders.1.id", "o2")]
        public void Opt_ReadsDottedPathsThroughMapsAndLists(string path, string expected)
        {
            Assert.Equal(expected, Data.Opt<string>(Tree(), path, null));
            Assert.True(Data.Has(Tree(), path));
        }

        /// <summary>
        /// These are four ways a path can miss: a key that is absent, index 2 in a two-item list, a
        /// segment below the scalar level 3, and a first key the root lacks.
        /// </summary>
        [Theory]
        [InlineData("account.gold")]
        [InlineData("orders.2.id")]
        [InlineData("account.level.deeper")]
        [InlineData("nothing.at.all")]
        public void MissingPath_GivesTheDefault_AndHasIsFalse(string path)
        {
            Dictionary<string, object> tree = Tree();

            Assert.Equal(-1, tree.Opt<int>(path, -1));
            // The object cast selects Opt with T as object, so the default "none" comes back
            // unchanged when the path misses.
            Assert.Equal("none", Data.Opt(tree, path, (object)"none"));
            Assert.False(tree.Has(path));
        }

        [Fact]
        public void Get_ThrowsDataError_ForAMissingPathOrAValueOfAnotherType()
        {
            Dictionary<string, object> tree = Tree();

            // The error carries the whole path that was asked for.
            DataError missing = Assert.Throws<DataError>(() => Data.Get<int>(tree, "account.gold"));
            Assert.Equal("account.gold", missing.Path);
            // Asking for a map where a long is stored, or for an int where the text "farm" is
            // stored, throws just as a missing path does.
            Assert.Throws<DataError>(() => tree.Get<IDictionary<string, object>>("account.level"));
            Assert.Throws<DataError>(() => tree.Get<int>("world.worlds.default.assetid"));
        }

        [Fact]
        public void Values_AreConvertedToTheTypeAskedFor()
        {
            Dictionary<string, object> tree = Tree();

            // JSON integers are stored as long and fractions as double, and Get<object> hands them
            // back as stored.
            Assert.IsType<long>(Data.Get<object>(tree, "account.level"));
            Assert.IsType<double>(Data.Get<object>(tree, "account.xp"));
            // The stored long 3 is converted on read to int, uint, float or string; as a string it
            // becomes "3".
            Assert.Equal(3, Data.Get<int>(tree, "account.level"));
            Assert.Equal(3u, Data.Opt<uint>(tree, "account.level", 0u));
            Assert.Equal(12.5f, Data.Get<float>(tree, "account.xp"));
            Assert.Equal("3", Data.Get<string>(tree, "account.level"));
            Assert.True(Data.Get<bool>(tree, "account.vip"));
            // An enum reads from its lower-case name "warning" and also from a number: 2L gives
            // WARNING.
            Assert.Equal(LogLevel.WARNING, Data.Get<LogLevel>(tree, "account.loglevel"));
            Assert.Equal(LogLevel.WARNING, Data.Obj("l", 2L).Get<LogLevel>("l"));
            // Has<T> also checks conversion, so Has<bool> on "counts" is false because that path
            // holds a map, even though the path exists.
            Assert.True(Data.Has<long>(tree, "account.level"));
            Assert.False(Data.Has<bool>(tree, "counts"));
        }

        [Fact]
        public void Collections_AreConvertedElementByElement()
        {
            Dictionary<string, object> tree = Tree();

            // IList<string> and string[] are both built by converting the stored list one element
            // at a time.
            Assert.Equal(new List<string> { "s1", "s2" }, Data.Get<IList<string>>(tree, "world.worlds.default.sectorids"));
            Assert.Equal(new[] { "s1", "s2" }, Data.Get<string[]>(tree, "world.worlds.default.sectorids"));
            Dictionary<string, int> counts = Data.Get<Dictionary<string, int>>(tree, "counts");
            Assert.Equal(4, counts["eggs"]);
            Assert.Equal(7, counts["milk"]);
            // "s1" and "s2" cannot become ints, so Opt returns its null default instead of
            // throwing.
            Assert.Null(Data.Opt<List<int>>(tree, "world.worlds.default.sectorids", null));
        }

        [Fact]
        public void Get_OfAMapOrList_ReturnsTheLiveNode()
        {
            Dictionary<string, object> tree = Tree();

            // Get of a map or list returns the stored node itself, so a write through it shows on
            // later reads of the tree.
            tree.Get<IDictionary<string, object>>("account")["gold"] = 10L;
            Data.Get<List<object>>(tree, "orders").Add(Data.Obj("id", "o3"));

            Assert.Equal(10, tree.Opt<int>("account.gold", 0));
            Assert.Equal("o3", tree.Opt<string>("orders.2.id"));
        }

        [Fact]
        public void Set_CreatesMissingMaps_ReplacesListItems_AndAppendsAtTheEnd()
        {
            Dictionary<string, object> tree = Tree();

            // "world.sectors" does not exist yet, so Set creates Dictionary nodes for "sectors"
            // and "s1" along the way.
            Data.Set(tree, "world.sectors.s1.assetid", "meadow");
            // Index 0 replaces o1. Index 2 on the two-item list equals its count, so the next Set
            // appends a new map and puts "id" in it, which makes the count 3.
            tree.Set("orders.0", Data.Obj("id", "first"));
            tree.Set<string>("orders.2.id", "third");

            Assert.Equal("meadow", Data.Get<string>(tree, "world.sectors.s1.assetid"));
            Assert.IsType<Dictionary<string, object>>(Data.Get<object>(tree, "world.sectors"));
            Assert.Equal("first", Data.Get<string>(tree, "orders.0.id"));
            Assert.Equal("third", Data.Get<string>(tree, "orders.2.id"));
            Assert.Equal(3, Data.Get<IList<object>>(tree, "orders").Count);
        }

        [Fact]
        public void Set_ThroughAPlainValue_OrPastTheEndOfAList_ThrowsDataError()
        {
            Dictionary<string, object> tree = Tree();

            // A path cannot be made below the scalar level. Index 5 lies past the one position a
            // list can append at, its count of 2.
            Assert.Throws<DataError>(() => Data.Set(tree, "account.level.deeper", 1));
            Assert.Throws<DataError>(() => Data.Set(tree, "orders.5", 1));
        }

        [Fact]
        public void Del_RemovesKeysAndListItems_AndReportsWhetherThereWasOne()
        {
            Dictionary<string, object> tree = Tree();

            // Del returns true only when it removed something. Removing orders.0 moves o2 down to
            // index 0.
            Assert.True(tree.Del("account.vip"));
            Assert.True(Data.Del(tree, "orders.0"));
            Assert.False(Data.Del(tree, "account.gold"));
            // A missing leaf and a missing parent both give false instead of an error.
            Assert.False(Data.Del(tree, "nothing.at.all"));

            Assert.False(Data.Has(tree, "account.vip"));
            Assert.Equal("o2", Data.Get<string>(tree, "orders.0.id"));
            Assert.Single(Data.Get<IList<object>>(tree, "orders"));
        }

        [Fact]
        public void GetOSD_SetsTheDefaultWhenMissing_AndOtherwiseReturnsWhatIsThere()
        {
            Dictionary<string, object> tree = Tree();
            Dictionary<string, object> fresh = Data.Obj();

            // "world.characters" is missing, so GetOSD stores the default it is given and returns
            // that same instance. "account" exists, so its stored map comes back and the Obj()
            // passed in is not used.
            IDictionary<string, object> created = Data.GetOSD<IDictionary<string, object>>(tree, "world.characters", fresh);
            IDictionary<string, object> existing = Data.GetOSD<IDictionary<string, object>>(tree, "account", Data.Obj());

            Assert.Same(fresh, created);
            Assert.Same(fresh, Data.Get<object>(tree, "world.characters"));
            Assert.Equal(3, existing.Opt<int>("level", 0));
        }

        [Fact]
        public void Obj_And_Arr_BuildMapsAndLists()
        {
            // Obj reads its arguments as alternating keys and values; Arr gathers its arguments
            // into a List<object>.
            Dictionary<string, object> obj = Data.Obj("a", 1, "b", Data.Arr("x", "y"));

            Assert.Equal(1, obj["a"]);
            Assert.Equal(new List<object> { "x", "y" }, obj["b"]);
            Assert.Empty(Data.Obj(new object[0]));
            Assert.Empty(Data.Arr());
            // With an odd number of arguments the last key has no value, and ArgumentException is
            // thrown.
            Assert.Throws<System.ArgumentException>(() => Data.Obj("a", 1, "b"));
        }

        [Fact]
        public void Clone_IsDeep()
        {
            Dictionary<string, object> tree = Tree();

            // Clone copies nested maps and lists as well. Setting level to 9 and clearing orders
            // on the copy leaves the original at 3 with two orders.
            Dictionary<string, object> copy = Data.Clone(tree);
            Data.Set(copy, "account.level", 9);
            Data.Get<List<object>>(copy, "orders").Clear();

            Assert.Equal(3, Data.Get<int>(tree, "account.level"));
            Assert.Equal(2, Data.Get<IList<object>>(tree, "orders").Count);
        }

        [Fact]
        public void ApplyDelta_SetsAndDeletesInOrder()
        {
            Dictionary<string, object> tree = Tree();
            // A delta entry of [path, value] sets the value and [path] alone deletes. Entries
            // apply in order to the tree passed in: level goes 3→4, vip is removed, sectors.s1 is
            // created, and orders.1 is removed, which leaves one order.
            IList<object> delta = JSON.Parse<List<object>>(
                "[[\"account.level\",4],[\"account.vip\"],[\"world.sectors.s1\",{\"assetid\":\"meadow\"}],[\"orders.1\"]]");

            IDictionary<string, object> result = Data.ApplyDelta(tree, delta);

            Assert.Same(tree, result);
            Assert.Equal(4, Data.Get<int>(tree, "account.level"));
            Assert.False(Data.Has(tree, "account.vip"));
            Assert.Equal("meadow", Data.Get<string>(tree, "world.sectors.s1.assetid"));
            Assert.Single(Data.Get<IList<object>>(tree, "orders"));
        }

        [Fact]
        public void ApplyDelta_AgainstAnEmptyMap_BuildsAWholeState_AndTheEmptyPathReplacesTheRoot()
        {
            // Entries applied to an empty map create their parent maps. The empty path "" swaps
            // the whole root for its value, so none of Tree()'s other keys remain.
            IList<object> build = JSON.Parse<List<object>>("[[\"account.level\",1],[\"inventory.eggs\",2]]");
            IList<object> replace = JSON.Parse<List<object>>("[[\"\",{\"account\":{\"level\":7}}]]");

            IDictionary<string, object> built = Data.ApplyDelta(Data.Obj(), build);
            IDictionary<string, object> replaced = Data.ApplyDelta(Tree(), replace);

            // The result is compact JSON, and the keys come out in the order the delta set them.
            Assert.Equal("{\"account\":{\"level\":1},\"inventory\":{\"eggs\":2}}", JSON.Stringify(built));
            Assert.Equal("{\"account\":{\"level\":7}}", replaced.Stringify());
        }

        [Fact]
        public void ApplyDelta_ReturnsNull_ForAMalformedDelta()
        {
            // Three entries are rejected: one that is not a list, one whose path is not a string,
            // and a set below a scalar. For each, ApplyDelta returns null instead of throwing.
            Assert.Null(Data.ApplyDelta(Tree(), Data.Arr("account.level")));
            Assert.Null(Data.ApplyDelta(Tree(), Data.Arr(Data.Arr(1, 2))));
            Assert.Null(Data.ApplyDelta(Tree(), Data.Arr(Data.Arr("account.level.deeper", 1))));
        }

        [Fact]
        public void Json_ParsesIntoMapsListsLongsAndDoubles_AndStringifiesBack()
        {
            // The date-like text stays a string; inside a list, integers become long, fractions
            // become double and null stays null.
            object parsed = JSON.Parse("{\"a\":[1,2.5,\"2017-12-01T00:00:00Z\",true,null],\"b\":{}}");

            IList<object> a = Data.Get<IList<object>>(parsed, "a");
            Assert.IsType<Dictionary<string, object>>(parsed);
            Assert.IsType<List<object>>(a);
            Assert.Equal(new object[] { 1L, 2.5, "2017-12-01T00:00:00Z", true, null }, a);
            Assert.Equal("{\"a\":[1,2.5,\"2017-12-01T00:00:00Z\",true,null],\"b\":{}}", JSON.Stringify(parsed));
            // The Formatting overload passes Newtonsoft's Indented setting through, which gives
            // output on several lines.
            Assert.Contains("\n", JSON.Stringify(parsed, Newtonsoft.Json.Formatting.Indented));
        }

        [Fact]
        public void Json_Parse_GivesNull_ForTextThatIsNotJsonOrNotTheTypeAskedFor()
        {
            // Truncated input, trailing text, empty text and an array asked for as a map all give
            // null instead of throwing.
            Assert.Null(JSON.Parse("{\"a\":"));
            Assert.Null(JSON.Parse("{} trailing"));
            Assert.Null(JSON.Parse(""));
            Assert.Null(JSON.Parse<Dictionary<string, object>>("[1,2]"));
        }
    }
}
