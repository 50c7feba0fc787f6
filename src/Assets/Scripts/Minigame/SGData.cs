/*
 * Holds the runtime state of one scrolling minigame: the definition from AddDef and the model from
 * AddModel, and both must be set before Init, Move or any catch call. Init and Move keep a queue
 * of chunk models in the model: Move adds distance, drops chunks scrolled past from the front,
 * then appends randomly chosen chunks for the player's level until at least MIN_CHUNKS_SIZE units
 * lie ahead. Per-object calls find a chunk model by its runtime id and record the outcome in it.
 * Catches also draw a weighted reward, credit the inventory, update catch totals and play audio,
 * and energy is counted and spent through the inventory.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using System;
using Core.Types;
using Core.Util;
using System.Linq;
using Kitty.DataModel;
using Kitty.Managers;

namespace Kitty.ScrollGame
{
    public class SGData : IDisposable {
        /// <summary>
        /// Looked up among the definition's audio defs after a catch; the success clip is chosen
        /// when the reward quantity is nonzero.
        /// </summary>
        public const string REWARD_SUCCESS_AUDIO_ID = "sfx_minigame_reward_success";
        public const string REWARD_FAILURE_AUDIO_ID = "sfx_minigame_reward_failure";

        private SGScriptableObject gameDef;
        private SGModel gameModel;
        
        /// <summary>
        /// Negative, so IsChunkComplete keeps a chunk until the distance into it exceeds its width
        /// by 5 units.
        /// </summary>
        private const float FISH_DESPAWN_X = -5.0f;

        #region chunk math constants
        
        // chunks much be at least this size
        public const float MIN_CHUNKS_SIZE = 45.0f;

        #endregion

        #region chunk variables

        ChunkDef currentChunk;
        List<ChunkObjectDef> currentObjects;
        /// <summary>
        /// Shuffled bag of chunk ids still to hand out; CreateNewChunk takes from its end and
        /// refills it only once it is empty.
        /// </summary>
        List<string> randomNoRepeatChunksIds = new List<string>();
        #endregion

        public SGData()
        {
        }

        /// <summary>
        /// A game without a definition or an energy item therefore always reports zero energy.
        /// </summary>
        public long Energy
        {
            get
            {
                if(gameDef == null || string.IsNullOrEmpty(gameDef.EnergyDef.EnergyItemId))
                {
                    return 0;
                }
                return InventoryManager.InventoryItemCount(gameDef.EnergyDef.EnergyItemId);
            }
        }

        public SGScriptableObject GameDef {  get { return gameDef; } }

        public SGModel GameModel {  get { return gameModel; } }

        /// <summary>
        /// Distinct drops ids shared by several chunks; ToList runs the lazy AllAssets iterator
        /// once.
        /// </summary>
        public IEnumerable<string> GetGameAssets() {
            var returnData = gameDef.AllAssets.Distinct().ToList();
            return returnData;
        }

        public void AddDef(SGScriptableObject loadedDef)
        {
            gameDef = loadedDef;
        }

        public void AddModel(SGModel loadedModel)
        {
            gameModel = loadedModel;
        }

        public void AddAdditionalData(PropertyContainer additionalData) {
            if(additionalData == null) {
                return;
            }
        }

        public void Init()
        {
            // this will create the new chunks we need
            AddNewChunks();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Ignores non-positive amounts and games without an energy item, and clamps to what is
        /// owned: owning 2 and asked for 5 spends 2.
        /// </summary>
        public void SpendEnergy(long energyToSpend = 1)
        {
            if (energyToSpend <= 0)
                return;
            
            if(string.IsNullOrEmpty(gameDef.EnergyDef.EnergyItemId))
            {
                return;
            }
            
            long energyOwned = InventoryManager.InventoryItemCount(gameDef.EnergyDef.EnergyItemId);
            if(energyOwned - energyToSpend < 0) {
                energyToSpend = energyOwned;
            }
            InventoryManager.SpendMinigameEnergyItem(gameDef.EnergyDef.EnergyItemId, energyToSpend, gameDef.gameId);
        }

        private void ValidateAll()
        {
            RemoveOldChunks();
            AddNewChunks();
        }

        /// <summary>
        /// Returns null and logs when no chunk model has chunkId. The catchable's guid is added to
        /// the chunk's caught list; if RevealCatchable stored a reward for it, that reward is used
        /// and removed so it applies once, otherwise a fresh one is drawn.
        /// </summary>
        public CatchableVO CatchCatchable(int chunkId, string catchableGuid, SGToolDef toolDef)
        {
            ChunkModel chunkModel = GetChunkModel(chunkId);
            if (chunkModel == null)
            {
                logger.Error("{0} is not a valid ChunkModel", chunkId);
                return null;
            }

            CatchableVO visibleCatchableVO = new CatchableVO();

            // add catchable to catchables.
            IList<string> caughtCatchables = chunkModel.CaughtCatchables;
            caughtCatchables.Add(catchableGuid);
            SGCatchableReward catchableReward = chunkModel.GetReward(catchableGuid);
            if (catchableReward == null)
            {
                catchableReward = GetCatchableReward();
            }
            else
            {
                // hit a catchableRevealed 
                chunkModel.RemoveReward(catchableGuid);
            }

            visibleCatchableVO.ItemId = catchableReward.ItemId;
            visibleCatchableVO.ItemAmount = catchableReward.Quantity;            

            chunkModel.CaughtCatchables = caughtCatchables;
      
            // does it get a great catch? we only check if the tool has a great catch chance
            if(toolDef.GreatCatchChance > 0)
            {
                // Chance is a percentage compared against a roll from 0 to 100: a modified chance
                // of 25 succeeds when the roll is at most 25.
                float chance = KittenBonusManager.GetBonusModifiedItemValue(toolDef.GreatCatchChance, toolDef.GreatCatchBonusDefId);
                visibleCatchableVO.GreatCatch = chance >= UnityEngine.Random.Range(0f, 100f);
            }
            if(visibleCatchableVO.GreatCatch) {
                // A great catch replaces the reward quantity rather than adding to it.
                visibleCatchableVO.ItemAmount = FishingManager.GreatCatchAmount;
            }
            visibleCatchableVO.Caught = true;

            // The inventory is credited with the final amount, and the returned delta context is
            // kept on the VO.
            visibleCatchableVO.DeltaContext = InventoryManager.AddScrollGameInventoryItem(visibleCatchableVO.ItemId, visibleCatchableVO.ItemAmount, gameDef.gameId);

            // Subclass hook that runs after the inventory credit and before the catch totals
            // change.
            OnCatchableCaught(visibleCatchableVO);

            // add to the numCatches for ending
            gameModel.NumCatches += visibleCatchableVO.ItemAmount;

            // keep track of this itemId as catching
            if (gameModel.CatchData.ContainsKey(catchableReward.ItemId))
            {
                // NumCatches counts the final amount while CatchData keeps the base reward
                // quantity: a base of 1 with a great catch amount of 3 adds 3 to NumCatches but 1
                // here.
                gameModel.CatchData[catchableReward.ItemId] += catchableReward.Quantity;
            }
            else
            {
                gameModel.CatchData.Add(catchableReward.ItemId, catchableReward.Quantity);
            }

            //play an audio clip if we have one
            AudioClip clip = gameDef.FindAudioClip(catchableReward.Quantity != 0 ? REWARD_SUCCESS_AUDIO_ID : REWARD_FAILURE_AUDIO_ID);
            // Nothing plays when the definition has no clip for the chosen id.
            if(clip != null)
            {
                AudioManager.PlayAudioDirect(clip);
            }

            return visibleCatchableVO;
        }

        /// <summary>
        /// Draws a reward now and stores it on the chunk under the guid, so a later CatchCatchable
        /// of the same guid grants exactly this reward. The returned VO is not marked caught and
        /// has no great catch; the result is null if the chunk id is unknown.
        /// </summary>
        public CatchableVO RevealCatchable(int chunkId, string catchableGuid)
        {
            ChunkModel chunkModel = GetChunkModel(chunkId);
            if (chunkModel == null)
            {
                logger.Error("{0} is not a valid ChunkModel", chunkId);
                return null;
            }

            SGCatchableReward catchableReward = GetCatchableReward();
            chunkModel.AddReward(catchableGuid, catchableReward);
            return new CatchableVO(catchableReward.ItemId, catchableReward.Quantity);
        }

        /// <summary>
        /// Only records the guid in the chunk's removed list; an unknown chunk id is logged and
        /// ignored. DestroyDebris does the same for debris.
        /// </summary>
        public void RemoveFish(int chunkId, string catchableGuid)
        {
            ChunkModel chunkModel = GetChunkModel(chunkId);
            if (chunkModel == null)
            {
                logger.Error("{0} is not a valid ChunkModel", chunkId);
                return;
            }

            IList<string> removedCatchables = chunkModel.RemovedCatchables;
            removedCatchables.Add(catchableGuid);

            chunkModel.RemovedCatchables = removedCatchables;
        }

        public void DestroyDebris(int chunkId, string obstacleGuid)
        {
            ChunkModel chunkModel = GetChunkModel(chunkId);
            if (chunkModel == null)
            {
                logger.Error("{0} is not a valid ChunkModel", chunkId);
                return;
            }

            IList<string> destroyedDebris = chunkModel.DestroyedDebris;
            destroyedDebris.Add(obstacleGuid);

            chunkModel.DestroyedDebris = destroyedDebris;
        }

        /// <summary>
        /// Distance is the run total; ChunkDist is the distance into the first chunk and is reduced
        /// as RemoveOldChunks drops chunks. Removal runs first so NewChunkNeeded measures from the
        /// new front chunk.
        /// </summary>
        public void Move(float dist)
        {
            gameModel.Distance += dist;
            gameModel.ChunkDist += dist;

            RemoveOldChunks();
            AddNewChunks();
        }

        /// <summary>
        /// Builds a weighted pick over spawn curves: curves with no entries or rejected by
        /// CanSpawnItem are skipped, and each remaining curve adds its reward with the weight of
        /// the first entry whose level range holds the player level.
        /// </summary>
        private SGCatchableReward GetCatchableReward()
        {
            WeightedRandomizer<KeyValuePair<string, int>> weightRandomizer = new WeightedRandomizer<KeyValuePair<string, int>>();
            foreach (var curveEntry in gameDef.SpawnCurves.Values)
            {
                if (curveEntry.SpawnCurveEntires.Count == 0)
                    continue;

                // figure out if item can spawn (i.e. the spawn gated item has been caught)
                bool canSpawnItem = CanSpawnItem(curveEntry.ItemId);
                if (!canSpawnItem)
                    continue;

                // find the closest spawn level
                List<SGSpawnCurveDef.SpawnCurveEntryDef> spawnCurveEntries = curveEntry.SpawnCurveEntires;
                SGSpawnCurveDef.SpawnCurveEntryDef useCurveEntry = null;
                // With entries for levels 1-5 and 6-10, a level 12 player falls past the last
                // entry and uses the 6-10 weight, while a player below the first range or in a gap
                // between ranges gets no entry and the curve adds nothing.
                for(int i = 0; i < spawnCurveEntries.Count; ++i)
                {
                    Range<int> range = spawnCurveEntries[i].LevelRange;
                    if(range.Contains(PlayerModel.Instance.Level))
                    {
                        useCurveEntry = spawnCurveEntries[i];
                        break;
                    }
                    else if(i == (spawnCurveEntries.Count - 1))
                    {
                        // there are some minigames that we want the fish to continue spawning after the last curve def level
                        // such as cancer cup. so if we're the last entry then just use it, assuming we are 
                        if(PlayerModel.Instance.Level > spawnCurveEntries[i].LevelRange.Max)
                        {
                            useCurveEntry = spawnCurveEntries[i];
                            break;
                        }
                    }
                }

                // if we found one add it to the randomizer
                if(useCurveEntry != null)
                {
                    weightRandomizer.AddEntry(curveEntry.Reward, useCurveEntry.Weight);
                }
            }

            KeyValuePair<string, int> entry = weightRandomizer.GetRandomEntry();
            return new SGCatchableReward(entry.Key, entry.Value);
        }

        /// <summary>
        /// The default lets every item spawn; subclasses can override it to gate items.
        /// </summary>
        protected virtual bool CanSpawnItem(string itemId)
        {
            return true;
        }

        protected virtual void OnCatchableCaught(CatchableVO caughtVO) { }

        /// <summary>
        /// Stops early when CreateNewChunk added nothing, which happens when no chunk suits the
        /// player level, so the loop cannot spin forever.
        /// </summary>
        private void AddNewChunks()
        {
            while (NewChunkNeeded())
            {
                int chunkCount = gameModel.Chunks.Count;
                CreateNewChunk();
                if (gameModel.Chunks.Count == chunkCount)
                    break;
            }
        }

        /// <summary>
        /// Walks chunks from the front while each is complete, subtracting its width from the
        /// distance: with ChunkDist 62 and a 50-wide first chunk, 62 &gt; 55, so it is removed and
        /// ChunkDist becomes 12.
        /// </summary>
        private void RemoveOldChunks()
        {
            // figure out our distance from start of the first chunk
            float distFromStart = gameModel.ChunkDist;

            for (int i = 0; i < gameModel.Chunks.Count; ++i)
            {
                ChunkModel chunkModel = gameModel.Chunks[i];
                if (IsChunkComplete(chunkModel.DefId, distFromStart))
                {
                    ChunkDef chunkDef = gameDef.Chunks[chunkModel.DefId];
                    distFromStart -= chunkDef.Width;

                    gameModel.RemoveChunkAtIndex(i);
                }
                else
                {
                    break;
                }
            }

            // update the model
            gameModel.ChunkDist = distFromStart;
        }

        private bool IsChunkComplete(string chunkId, float distFromStart)
        {
            ChunkDef chunkDef = gameDef.Chunks[chunkId];
            return distFromStart > chunkDef.Width - FISH_DESPAWN_X;
        }

        /// <summary>
        /// Counts the units still ahead: the unseen part of the first chunk plus every later
        /// chunk's width. A 50-wide first chunk at ChunkDist 20 plus a 10-wide chunk gives 40,
        /// which is under 45, so another chunk is needed; with no chunks one is always needed.
        /// </summary>
        private bool NewChunkNeeded()
        {
            if (gameModel.Chunks.Count == 0)
                return true;

            // figure out how many units are in the chunks after the current one
            float unitsInChunks = gameDef.Chunks[gameModel.Chunks[0].DefId].Width - gameModel.ChunkDist;
            for (int i = 1; i < gameModel.Chunks.Count; ++i)
            {
                unitsInChunks += gameDef.Chunks[gameModel.Chunks[i].DefId].Width;
            }

            return unitsInChunks < MIN_CHUNKS_SIZE;
        }

        /// <summary>
        /// The bag is built for the player level at refill time, so a level change takes effect
        /// only at the next refill; if the bag is still empty after refilling, an error is logged
        /// and no chunk is added.
        /// </summary>
        private void CreateNewChunk()
        {
            /*
             * figure out if this chunk is spawnable
             * only supports levelrange from config for now, hack around for quick buyables!
             * picks randomly from the ones that match the given player level
             */

            int playerLevel = PlayerModel.Instance.Level;

            /*
             * first we generate a random order of all chunk ids that don't match the last chunk.
             * this is so we cycle through them instead of randomly picking each time. 
             * we also filter out any chunks without matching level ranges at the start
             */ 
            string chosenChunkId = null;

            // if we don't have any left just generate a new list
            if (randomNoRepeatChunksIds.Count == 0)
            {
                string curChunkId = string.Empty;
                if (gameModel.Chunks.Count > 0)
                {
                    curChunkId = gameModel.Chunks.Last().DefId;
                }

                // Sorting by Random.value shuffles the matching ids; excluding the last model
                // chunk's id only prevents a repeat where one bag ends and the next begins.
                randomNoRepeatChunksIds = gameDef.Chunks
                    .Where(kvp => kvp.Value.LevelRange.Contains(playerLevel))
                    .OrderBy(x => UnityEngine.Random.value)
                    .Select(x => x.Key)
                    .Where(x => x != curChunkId)
                    .ToList();
            }

            if (randomNoRepeatChunksIds.Count != 0)
            {
                // Taking from the end avoids shifting the list on removal.
                chosenChunkId = randomNoRepeatChunksIds[randomNoRepeatChunksIds.Count - 1];
                randomNoRepeatChunksIds.RemoveAt(randomNoRepeatChunksIds.Count - 1);
            }

            // add the chunk if we found one
            if (!string.IsNullOrEmpty(chosenChunkId))
            {
                gameModel.AddChunk(chosenChunkId);
            }
            else
            {
                logger.Error("Cannot find legal chunk for player");
            }
        }

        /// <summary>
        /// Matches the model's runtime Id, not its DefId; returns null when absent, which callers
        /// log.
        /// </summary>
        private ChunkModel GetChunkModel(int chunkId)
        {
            return gameModel.Chunks.FirstOrDefault(x => x.Id == chunkId);
        }

        private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<SGData>();
    }
}
