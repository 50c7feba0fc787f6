/*
 * Keeps the world's live characters in two static maps keyed by id, one for models and one for
 * scene components, and backs them with a per-character state dictionary held in the world state.
 * LoadView must run first: it binds the saved state and the destroyed-id list, recreates every
 * character that has saved state, then creates definitions flagged for immediate creation unless
 * they were already created or previously destroyed. CreateCharacter fills in missing state from
 * the definition's initial marker and state, instantiates the prefab under the world's character
 * container and registers it in both maps. DestroyCharacter reverses this, deletes the saved state
 * and records the id as destroyed. UI characters come from a separate prefab and are never added
 * to the maps.
 */
using System.Collections.Generic;
using System.Linq;
using gs.log;
using gs;
using Kitty.Tracking;
using Core;
using Kitty.DataModel;
using Kitty.GameStates.World;
using Kitty.GameStates.World.Buildings;
using Kitty.Managers;
using UnityEngine;

namespace Kitty.Characters
{
    public static class CharacterManager
    {
        /// <summary>
        /// World-state key whose value maps each character id to that character's own state
        /// dictionary.
        /// </summary>
        public const string CHARACTER_KEY = "characters";
        /// <summary>
        /// World-state key for the list of ids destroyed through DestroyCharacter, which LoadView
        /// consults so immediate-create characters stay gone.
        /// </summary>
        public const string DESTROYED_CHARACTERS_KEY = "destroyedCharacters";
        public const string CHARACTER_ROOT_TRANSFORM = "Characters";

        private static gs.log.Logger logger = LoggerFactory.GetLogger<Kitty.Utils.DefaultLogger>();
        /// <summary>
        /// Bound by LoadView; CreateCharacter adds entries and DestroyCharacter deletes them, so it
        /// must be set before either is called.
        /// </summary>
        private static IDictionary<string, object> stateData;
        /// <summary>
        /// Set by LoadView and nulled by UnloadView, so ShouldCreateCharacterImmediately and
        /// DestroyCharacter only work between those two calls.
        /// </summary>
        private static IList<object> destroyedCharacters;

        /// <summary>
        /// Kept in step with characterMap: CreateCharacter and CreateCharacterInstance with
        /// register add to both, while DestroyCharacter and UnloadView remove from both.
        /// </summary>
        private static Dictionary<string, CharacterModel> characterModelMap = new Dictionary<string, CharacterModel>();
        private static Dictionary<string, Character> characterMap = new Dictionary<string, Character>();

        /// <summary>
        /// Loaded lazily by the first CreateCharacterInstance call and cached; Dispose destroys it
        /// so the next creation loads it again.
        /// </summary>
        private static GameObject characterPrefabGO;

        public const string CHARACTER_PREFAB_PATH = "Runtime/Characters/CharacterContainer";

        /// <summary>
        /// Cached the same way by CreateUICharacter; Dispose does not release it.
        /// </summary>
        private static GameObject uiCharacterPrefabGO;
        public const string UI_CHARACTER_PREFAB_PATH = "Runtime/Characters/UICharacterContainer";

        public static void LoadView(World world)
        {
            stateData = gs.data.Data.GetOSD<IDictionary<string, object>>(world.Model.State, CharacterManager.CHARACTER_KEY,
                new Dictionary<string, object>());
            // Ids created from saved state, so the definition pass below does not create them a
            // second time.
            var createdCharacters = new List<string>();
            foreach (string id in stateData.Keys)
            {
                CreateCharacter(id);
                createdCharacters.Add(id);
            }

            destroyedCharacters = gs.data.Data.GetOSD<IList<object>>(world.Model.State, DESTROYED_CHARACTERS_KEY,
                new List<object>());

            // A definition with CreateImmediately set that has no saved state and is not in the
            // destroyed list is created here from its initial marker and state.
            foreach (CharacterDef def in ItemManager.GetItemDefs(ItemDef.ItemType.Character))
            {
                if (!ShouldCreateCharacterImmediately(def, createdCharacters))
                    continue;

                CreateCharacter(def.Id);
            }
        }

        public static void UnloadView()
        {
            // Unity's overloaded null check also skips characters whose GameObject was already
            // destroyed elsewhere. Each remaining character is disposed before its GameObject is
            // destroyed.
            foreach (Character character in characterMap.Values)
            {
                if (character == null)
                    continue;

                character.Dispose();
                GameObject.Destroy(character.gameObject);
            }

            characterModelMap.Clear();
            characterMap.Clear();

            // stateData is kept, so the saved character state is not touched by unloading.
            destroyedCharacters = null;
        }

        public static void Dispose()
        {
            UnloadView();

            GameObject.Destroy(characterPrefabGO);
            characterPrefabGO = null;
        }

        /// <summary>
        /// Reads destroyedCharacters, so this throws if LoadView has not bound that list.
        /// </summary>
        public static bool ShouldCreateCharacterImmediately(CharacterDef def, List<string> createdCharacters)
        {
            return def.CreateImmediately && !createdCharacters.Contains(def.Id)
                && !destroyedCharacters.Contains(def.Id);
        }

        /// <summary>
        /// When the id is already registered with a live object, that instance is returned and the
        /// callback is either chained onto LoadedCallback while it is still loading or invoked at
        /// once. A stale entry whose object is gone is dropped from characterMap, and a new
        /// instance is then built.
        /// </summary>
        public static Character CreateCharacter(string id, System.Action<string> onCharacterLoaded = null)
        {
            {
                // if a character with this id already exists, reuse it
                if (characterMap.ContainsKey(id))
                {
                    logger.Warn("Character {0} has already been created", id);

                    var character = characterMap[id];
                    if (character != null)
                    {
                        if (onCharacterLoaded != null)
                        {
                            if (character.IsLoading)
                            {
                                character.LoadedCallback += onCharacterLoaded;
                            }
                            else
                            {
                                onCharacterLoaded(id);
                            }
                        }

                        return characterMap[id];
                    }
                    else
                    {
                        // do not have a valid character object in the scene
                        // okay to remove the entry from the map
                        characterMap.Remove(id);
                    }
                }
            }

            {
                // get def
                CharacterDef def = GetDef(id);
                if (def == null)
                {
                    logger.Error("Unable to create character " + id);
                    return null;
                }

                // init state data
                IDictionary<string, object> state = null;
                // A new id gets a state of the form { marker: def.InitialMarkerId, state:
                // def.InitialState }, stored in stateData so it is saved. An id with saved state
                // reuses it unchanged.
                if (!stateData.ContainsKey(id))
                {
                    state = new Dictionary<string, object>()
                    {
                        { "marker", def.InitialMarkerId },
                        { "state", def.InitialState },
                    };
                    gs.data.Data.Set<IDictionary<string, object>>(stateData, id, state);
                }
                else
                {
                    state = gs.data.Data.Get<IDictionary<string, object>>(stateData, id);
                }

                // create character instance + gameobject
                var character = CreateCharacterInstance(id, state, onCharacterLoaded);
                characterModelMap.Add(id, character.CharacterModel);
                characterMap.Add(id, character);

                return character;
            }
        }

        /// <summary>
        /// Collects prefab ids to load ahead of time: one for each character id in the given state
        /// that has a definition, then those of immediate-create definitions not already listed.
        /// The destroyed list is not consulted. PrefabId can throw when a definition's default
        /// prefab cannot be resolved.
        /// </summary>
        public static List<string> GetPreloadCharacterAssets(IDictionary<string, object> characterStateData)
        {
            var preloadAssets = new List<string>();
            foreach (var charc in characterStateData.Keys)
            {
                var characterDef = GetDef(charc);
                if (characterDef == null) continue;

                preloadAssets.Add(characterDef.PrefabId);
            }

            foreach (var charc in ItemManager.GetItemDefs<CharacterDef>())
            {
                if (!charc.CreateImmediately) continue;

                if (!preloadAssets.Contains(charc.PrefabId))
                {
                    preloadAssets.Add(charc.PrefabId);
                }
            }

            return preloadAssets;
        }

        /// <summary>
        /// Returns null when the prefab cannot be loaded. The callback is subscribed before Init
        /// runs. The new object is parented under WorldManager.CurrentWorld's character container,
        /// so a current world must exist. With register set, the id is added to both maps, and
        /// Dictionary.Add throws if the id is already there.
        /// </summary>
        public static Character CreateCharacterInstance(string id, IDictionary<string, object> state,
                                                        System.Action<string> onCharacterLoaded = null,
                                                        bool register = false)
        {
            if (characterPrefabGO == null)
            {
                characterPrefabGO = Resources.Load<GameObject>(CHARACTER_PREFAB_PATH);
                if (characterPrefabGO == null)
                {
                    logger.Error("Unable to load character template gameobject at " + CHARACTER_PREFAB_PATH);
                    return null;
                }
            }

            CharacterModel characterModel = new CharacterModel(id, state);
            GameObject characterGo = GameObject.Instantiate(characterPrefabGO) as GameObject;
            Character character = characterGo.GetComponent<Character>();
            character.LoadedCallback += onCharacterLoaded;
            character.Init(characterModel);
            character.transform.parent = WorldManager.CurrentWorld.CharacterContainer;

            if (register)
            {
                characterModelMap.Add(id, characterModel);
                characterMap.Add(id, character);
            }
            return character;
        }

        /// <summary>
        /// Returns null for an id that has no character definition.
        /// </summary>
        public static UICharacter CreateUICharacter(string id, System.Action onCharacterLoaded = null)
        {
            // get def
            CharacterDef characterDef = GetDef(id);
            if (characterDef == null)
            {
                logger.Error("Unable to create character " + id);
                return null;
            }

            return CreateUICharacter(characterDef, onCharacterLoaded);
        }

        /// <summary>
        /// SetParent with worldPositionStays set to false, followed by zeroed local position and
        /// rotation, puts the UI character at the container's origin. The result is not registered,
        /// so the caller owns its lifetime.
        /// </summary>
        public static UICharacter CreateUICharacter(CharacterDef characterDef, System.Action onCharacterLoaded = null)
        {
            if (uiCharacterPrefabGO == null)
            {
                uiCharacterPrefabGO = Resources.Load<GameObject>(UI_CHARACTER_PREFAB_PATH);
                if (uiCharacterPrefabGO == null)
                {
                    logger.Error("Unable to load UI character template gameobject at " + UI_CHARACTER_PREFAB_PATH);
                    return null;
                }
            }

            GameObject characterGo = GameObject.Instantiate(uiCharacterPrefabGO) as GameObject;
            UICharacter character = characterGo.GetComponent<UICharacter>();
            character.CharacterModelLoadedEvent += onCharacterLoaded;
            character.Init(characterDef);

            character.transform.SetParent(WorldManager.CurrentWorld.CharacterContainer, false);
            character.transform.localPosition = Vector3.zero;
            character.transform.localRotation = Quaternion.identity;

            return character;
        }

        /// <summary>
        /// An unknown id returns without changing saved state or the destroyed list. Otherwise the
        /// character is disposed, unregistered and destroyed, its state is deleted and its id is
        /// recorded, which stops LoadView from recreating it.
        /// </summary>
        public static void DestroyCharacter(string id)
        {
            Character character = GetCharacter(id);
            if (character == null)
            {
                return;
            }

            character.Dispose();
            characterModelMap.Remove(id);
            characterMap.Remove(id);
            GameObject.Destroy(character.gameObject);

            if (stateData.ContainsKey(id))
            {
                gs.data.Data.Del(stateData, id);
            }

            destroyedCharacters.Add(id);
        }

        public static CharacterDef GetDef(string id)
        {
            return ItemManager.GetItemDef<CharacterDef>(id);
        }

        /// <summary>
        /// Returns null for ids that are not registered.
        /// </summary>
        public static CharacterModel GetCharacterModel(string id)
        {
            CharacterModel character = null;
            characterModelMap.TryGetValue(id, out character);

            return character;
        }

        public static Character GetCharacter(string id)
        {
            Character character = null;
            characterMap.TryGetValue(id, out character);

            return character;
        }

        /// <summary>
        /// Returns a new list on each read, so callers may create or destroy characters while they
        /// iterate it.
        /// </summary>
        public static List<Character> AllCharacters
        {
            get
            {
                return characterMap.Values.ToList();
            }
        }

        /// <summary>
        /// Filters definitions, not live characters, so the list also includes characters that have
        /// no instance.
        /// </summary>
        public static List<CharacterDef> GetAssociatedCharactersDefsByBuildingId(string buildingId)
        {
            var res = ItemManager.GetItemDefs<CharacterDef>().Where(def => def.AssociatedBuildingId == buildingId);
            return res.ToList();
        }

        /// <summary>
        /// A character counts when the building's transform is its own transform or any ancestor,
        /// found by walking the parent chain up to the root.
        /// </summary>
        public static List<Character> GetCharactersAtBuilding(BaseBuilding building)
        {
            var res = new List<Character>();

            foreach (var charc in characterMap.Values)
            {
                var curr = charc.transform;
                while (curr != null)
                {
                    if (curr == building.transform)
                    {
                        res.Add(charc);
                        break;
                    }

                    curr = curr.parent;
                }
            }

            return res;
        }

        /// <summary>
        /// Returns the first matching definition in ItemManager order, or null when the building
        /// has no primary character.
        /// </summary>
        public static CharacterDef GetPrimaryCharacterDefAtBuilding(string buildingId)
        {
            foreach (CharacterDef charc in ItemManager.GetItemDefs(ItemDef.ItemType.Character))
            {
                if (charc.AssociatedBuildingId == buildingId && charc.Primary)
                {
                    return charc;
                }
            }

            return null;
        }

        /// <summary>
        /// Null when there is no primary definition or when that character has not been created.
        /// </summary>
        public static Character GetPrimaryCharacterAtBuilding(string buildingId)
        {
            var def = GetPrimaryCharacterDefAtBuilding(buildingId);
            if (def == null)
            {
                return null;
            }
            return GetCharacter(def.Id);
        }

        /// <summary>
        /// Determines whether the character's associated building is in world at the moment.
        /// </summary>
        /// <returns><c>true</c> if this building is in world; otherwise, <c>false</c>.</returns>
        /// <param name="character">Character.</param>
        public static bool IsCharactersBuildingInWorld(Character character)
        {
            return BuildingManager.GetBuilding(character.CharacterDef.AssociatedBuildingId) != null;
        }

        /// <summary>
        /// Determines whether the character is unlocked.
        /// </summary>
        /// <returns><c>true</c> if character is unlocked; otherwise, <c>false</c>.</returns>
        /// <param name="character">Character.</param>
        public static bool IsCharacterUnlocked(Character character)
        {
            // A missing or empty unlock quest id means the character is always unlocked.
            if (string.IsNullOrEmpty(character.CharacterDef.UnlockQuestId))
            {
                return true;
            }
            return KittyQuestManager.IsQuestCompleted(character.CharacterDef.UnlockQuestId);
        }

        /// <summary>
        /// Appends to the destroyed list in the given state the id of every character definition
        /// whose "characterdestroyed" tracking count is above zero. The local variable shadows the
        /// static field, and ids already present are not checked, so a second run appends them
        /// again.
        /// </summary>
        public static void MigrateDestroyedCharacters(IDictionary<string, object> state)
        {
            var destroyedCharacters = gs.data.Data.GetOSD<IList<object>>(state, DESTROYED_CHARACTERS_KEY,
                new List<object>());

            var kittyDefs = ItemManager.GetItemDefs(ItemDef.ItemType.Character).Select(x => x.Id);

            var deletedKitties = kittyDefs.Where(x => ActionTracker.GetTrackCount(ActionTracker.ConstructPath("characterdestroyed", x)) > 0);

            foreach(var kitty in deletedKitties)
            {
                destroyedCharacters.Add(kitty);
            }
        }

        public static bool IsKitten(CharacterType type)
        {
            return type == CharacterType.Kitten;
        }

        public static IEnumerable<CharacterDef> GetKittenDefs()
        {
            return GetCharacterDefs(CharacterType.Kitten);
        }

        /// <summary>
        /// Null types returns null. Calling with no arguments passes an empty array and gives an
        /// empty sequence. The filter runs lazily each time the result is enumerated.
        /// </summary>
        public static IEnumerable<CharacterDef> GetCharacterDefs(params CharacterType[] types)
        {
            if (types == null)
            {
                return null;
            }

            return ItemManager.GetItemDefs<CharacterDef>().Where(x => types.Contains(x.CharacterType));
        }
    }
}
