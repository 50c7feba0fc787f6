/*
 * Builds a one-chunk scroll game from inline spawn-curve JSON and reveals catchables in that chunk
 * at a fixed player level. Each test seeds Unity's Random before building the game, so the
 * weighted draws repeat from run to run. The assertions then look at the item and amount of every
 * revealed catchable.
 */
using System.Collections.Generic;
using System.Linq;
using gs.data;
using Kitty.ScrollGame;
using Kitty.Tests.DataModel;
using UnityEngine;
using Xunit;

namespace Kitty.Tests.ScrollGame
{
    // What a scroll game's catchable holds is drawn on the game's spawn curves at the player's level: the radar reveals
    // it (SGData.RevealCatchable) and the chunk keeps it for the catch.
    [Collection("Engine")]
    public class SpawnCurveTests
    {
        // One chunk (a pond 50 units wide, any level) is enough to fill the game's view.
        private const string CHUNKS = "{\"pond\": {\"width\": 50, \"catchables\": {\"fish1\": {\"config\": {\"assetid\": \"Fish\"}}}}}";

        /// <summary>
        /// The level is stored as a long, the numeric type the other state documents in these tests
        /// use.
        /// </summary>
        private static Dictionary<string, object> PlayerAtLevel(int level)
        {
            return Data.Obj("account", Data.Obj("level", (long)level));
        }

        /// <summary>
        /// Registers the definition, then an empty model, and only then calls Init, so Init sees
        /// both. The def's gameId ties them together.
        /// </summary>
        private static SGData Game(string spawnCurves)
        {
            SGScriptableObject def = ScriptableObject.CreateInstance<SGScriptableObject>();
            def.gameId = "fishing";
            def.chunkData = new TextAsset(CHUNKS);
            def.spawnCurvesData = new TextAsset(spawnCurves);
            SGData game = new SGData();
            game.AddDef(def);
            game.AddModel(new SGModel(Data.Obj()));
            game.Init();
            return game;
        }

        /// <summary>
        /// Reveals fish0 up to fish(count-1) in the first chunk and returns them in that order.
        /// </summary>
        private static List<CatchableVO> Reveal(SGData game, int count)
        {
            int chunkId = game.GameModel.Chunks[0].Id;
            return Enumerable.Range(0, count).Select(i => game.RevealCatchable(chunkId, "fish" + i)).ToList();
        }

        [Fact]
        public void TheEntryForThePlayersLevelWeighsEachCurve_AndTheChunkKeepsWhatWasRevealed()
        {
            using (new OfflineGame(null, PlayerAtLevel(12)))
            {
                // A fixed seed makes the weighted draws below the same on every run.
                Random.InitState(7);
                // At level 12 bass's 11–20 entry has weight 1 and carp's 11–20 entry has weight 0.
                // Only bass can be drawn; carp's weight of 5 applies only at levels 1–10.
                SGData game = Game("[" +
                    "{\"id\": \"bass\", \"itemid\": \"bass\", \"quantity\": 2, \"curve\": [{\"levelrange\": {\"min\": 11, \"max\": 20}, \"weight\": 1}]}," +
                    "{\"id\": \"carp\", \"itemid\": \"carp\", \"curve\": [{\"levelrange\": {\"min\": 1, \"max\": 10}, \"weight\": 5}, {\"levelrange\": {\"min\": 11, \"max\": 20}, \"weight\": 0}]}]");

                List<CatchableVO> revealed = Reveal(game, 20);

                Assert.All(revealed, vo => { Assert.Equal("bass", vo.ItemId); Assert.Equal(2, vo.ItemAmount); });
                // fish3 was revealed in the loop (i = 3), so the chunk must hold the reward drawn
                // for it.
                SGCatchableReward kept = game.GameModel.Chunks[0].GetReward("fish3");
                Assert.Equal("bass", kept.ItemId);
                Assert.Equal(2, kept.Quantity);
            }
        }

        [Fact]
        public void ACurveGoesOnAboveItsLastEntry_ButNotBelowItsFirst()
        {
            using (new OfflineGame(null, PlayerAtLevel(12)))
            {
                Random.InitState(11);
                // Level 12 lies above trout's only entry (max 5), whose weight carries on upward.
                // It lies below pike's first entry (min 20), where pike has no weight, so every
                // draw is trout.
                SGData game = Game("[" +
                    "{\"id\": \"trout\", \"itemid\": \"trout\", \"curve\": [{\"levelrange\": {\"min\": 1, \"max\": 5}, \"weight\": 1}]}," +
                    "{\"id\": \"pike\", \"itemid\": \"pike\", \"curve\": [{\"levelrange\": {\"min\": 20, \"max\": 30}, \"weight\": 10}]}]");

                Assert.All(Reveal(game, 20), vo => Assert.Equal("trout", vo.ItemId));
            }
        }

        [Fact]
        public void CurvesAreDrawnInProportionToTheirWeights()
        {
            using (new OfflineGame(null, PlayerAtLevel(3)))
            {
                Random.InitState(3);
                SGData game = Game("[" +
                    "{\"id\": \"perch\", \"itemid\": \"perch\", \"curve\": [{\"levelrange\": {\"min\": 1, \"max\": 10}, \"weight\": 3}]}," +
                    "{\"id\": \"boot\", \"itemid\": \"boot\", \"quantity\": 0, \"curve\": [{\"levelrange\": {\"min\": 1, \"max\": 10}, \"weight\": 1}]}]");

                // With weights 3 and 1, perch should take about three quarters of 400 draws, that
                // is 300. The range 260–340 allows 40 either way for chance.
                List<CatchableVO> revealed = Reveal(game, 400);

                int perch = revealed.Count(vo => vo.ItemId == "perch");
                Assert.InRange(perch, 260, 340);
                // A quantity of 0 in the curve is kept as an amount of 0.
                Assert.All(revealed.Where(vo => vo.ItemId == "boot"), vo => Assert.Equal(0, vo.ItemAmount));
            }
        }
    }
}
