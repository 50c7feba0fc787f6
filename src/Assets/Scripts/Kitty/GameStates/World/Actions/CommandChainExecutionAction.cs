/*
 * Runs, as a world state action, a command chain taken from its state data, and lets commands
 * limit which colliders the player can touch. On enter it validates the state data, builds the
 * chain, preloads assets the queued commands request (showing a loading panel if they are not on
 * the device), waits for characters still loading and then starts the chain. Collider changes are
 * recorded so ReturnCollidersToPreviousState can undo them before each new restriction and on
 * completion. If the chain finishes while another state is on top, completion waits until Resume.
 */
using Core;
using Core.AssetManager;
using Kitty.Characters;
using Kitty.GameStates.World.Buildings;
using Kitty.Command;
using Kitty.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;

namespace Kitty.GameStates.World.Actions
{
	public class CommandChainExecutionAction : BaseAction
	{
		public const string CHAIN_DATA_KEY = "chaindatakey";

		/// <summary>
		/// Layer names whose colliders are never toggled; the constructor turns them into layer
		/// indices.
		/// </summary>
		private static readonly string[] IGNORED_COLLIDER_LAYERS = new string[1]
		{
			"ShadowReceiver"
		};

		private static gs.log.Logger logger = gs.LoggerFactory.GetLogger<CommandChainExecutionAction>();

		private CommandChain commandChain;

		/// <summary>
		/// Maps each changed collider to {enabled before the change, enabled value this action
		/// set}.
		/// </summary>
		private Dictionary<Collider, bool[]> changedColliders = new Dictionary<Collider, bool[]>();

		private int[] ignoredColliderLayers;

		private bool completeOnResume;

		/// <summary>
		/// Object ids added to every whitelist built by MapIds, so their colliders stay enabled
		/// under any whitelist.
		/// </summary>
		private static HashSet<string> defaultWhitelistedObjectIds = new HashSet<string>
		{
			"6aeb9823-fcb9-4c13-b16a-ff404a48a925"
		};

		private IDisposable loadingPanelHandle;

		/// <summary>
		/// Number of characters whose loaded callback is still pending; the chain starts when it
		/// drops to zero.
		/// </summary>
		private int characterLoadWaitCount;

        public CommandChainExecutionAction()
        {
            ignoredColliderLayers = (from l in IGNORED_COLLIDER_LAYERS
                                     select UnityEngine.LayerMask.NameToLayer(l)).ToArray();
        }

		public override void OnEnter()
		{
			base.OnEnter();
			try
			{
				AssertStateData(new List<State<WorldState>.StateDataValidator>
				{
					new State<WorldState>.StateDataValidator("chaindatakey", typeof(List<object>))
				});
			}
			catch (UnityException ex)
			{
				logger.Error(ex.Message);
				// Invalid state data ends the action right away without building a chain.
				Complete();
				return;
			}
			List<object> chainData = stateData.Get<List<object>>("chaindatakey");
			commandChain = new CommandChain(this, stateData, chainData, OnCommandChainComplete);
			List<string> list = new List<string>();
			// Only commands that were actually queued contribute preload asset ids.
			foreach (BaseCommand command in commandChain.Commands)
			{
				command.AddPreloadAssetIds(list);
			}
			if (list.Count > 0)
			{
				if (!AssetManager.Instance.AreAssetsOnDevice(list))
				{
					loadingPanelHandle = WorldViewerUI.Instance.ShowLoadingPanel();
				}
				AssetManager.Instance.LoadAssetsAsync(list, OnLoadAssetsSuccess, OnLoadAssetsFailure, false);
			}
			else
			{
				WaitForCharacterLoad();
			}
		}

		private void OnLoadAssetsSuccess(AssetLoadProxy proxy)
		{
			if (loadingPanelHandle != null)
			{
				loadingPanelHandle.Dispose();
				loadingPanelHandle = null;
			}
			WaitForCharacterLoad();
		}

		private void WaitForCharacterLoad()
		{
			foreach (Character allCharacter in CharacterManager.AllCharacters)
			{
				if (allCharacter.IsLoading)
				{
					allCharacter.LoadedCallback += OnCharacterLoaded;
					characterLoadWaitCount++;
				}
			}
			// With no characters loading, the chain starts at once.
			if (characterLoadWaitCount == 0)
			{
				commandChain.Start();
			}
		}

		private void OnCharacterLoaded(string characterId)
		{
			characterLoadWaitCount--;
			// Each character's callback is removed after it fires, so one character is counted
			// only once.
			CharacterManager.GetCharacter(characterId).LoadedCallback -= OnCharacterLoaded;
			if (characterLoadWaitCount == 0)
			{
				commandChain.Start();
			}
		}

		private void OnLoadAssetsFailure(AssetLoadError error)
		{
			if (loadingPanelHandle != null)
			{
				loadingPanelHandle.Dispose();
				loadingPanelHandle = null;
			}
			// A failed asset load still starts the chain, without waiting for loading characters.
			commandChain.Start();
		}

		/// <summary>
		/// True only when the first command entry in the chain data is SKIP_INTRO; a null or empty
		/// list gives false.
		/// </summary>
		public static bool ShouldSkipIntro(PropertyContainer data)
		{
			List<object> list = data.Get<List<object>>("chaindatakey");
			if (list == null || list.Count == 0)
			{
				return false;
			}
			string a = gs.data.Data.Opt<string>(list[0], "command", (string)null);
			return a == "SKIP_INTRO";
		}

		public override void Resume()
		{
			// Completion deferred by OnCommandChainComplete happens once this action is back on
			// top.
			if (completeOnResume)
			{
				Complete();
			}
		}

		public override void Complete()
		{
			// The quest manager is told first, then colliders are restored before the base
			// completion runs.
			KittyQuestManager.OnCommandChainComplete(commandChain);
			ReturnCollidersToPreviousState();
			base.Complete();
		}

		public override bool HandleBackButton()
		{
			return true;
		}

		protected override void HandleChangeAction(BaseAction action, PropertyContainer properties)
		{
			// Other actions are pushed on top instead of replacing this one, so the chain can
			// resume afterwards.
			stateMachine.PushState(action, properties);
		}

		public void DisableAllColliders()
		{
			// A null whitelist leaves only colliders with the default whitelisted ids enabled.
			WhitelistCollidersByObjectId(null);
		}

		public void BlacklistCollidersByObjectId(List<string> blacklist)
		{
			// Earlier changes are undone first so the new records hold the original enabled
			// values.
			ReturnCollidersToPreviousState();
			HashSet<string> blacklistedObjectIds = MapIds(blacklist, false);
			Collider[] componentsInChildren = KittyGameStateController.Instance.UIRootTransform.GetComponentsInChildren<Collider>();
			BlacklistCollidersByObjectId(componentsInChildren, blacklistedObjectIds);
			componentsInChildren = WorldManager.CurrentWorld.transform.GetComponentsInChildren<Collider>();
			BlacklistCollidersByObjectId(componentsInChildren, blacklistedObjectIds);
		}

		public void WhitelistCollidersByObjectId(List<string> whitelist)
		{
			ReturnCollidersToPreviousState();
			HashSet<string> whitelistedObjectIds = MapIds(whitelist);
			Collider[] componentsInChildren = KittyGameStateController.Instance.UIRootTransform.GetComponentsInChildren<Collider>();
			WhitelistCollidersByObjectId(componentsInChildren, whitelistedObjectIds);
			componentsInChildren = WorldManager.CurrentWorld.transform.GetComponentsInChildren<Collider>();
			WhitelistCollidersByObjectId(componentsInChildren, whitelistedObjectIds);
		}

		public void WhitelistQuestLogEntry(string questId)
		{
			ReturnCollidersToPreviousState();
			DisableAllColliders();
			WorldUI.Instance.QuestLogView.WhitelistEntry(questId);
		}

		private void WhitelistCollidersByObjectId(Collider[] colliders, HashSet<string> whitelistedObjectIds)
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				Collider col = colliders[i];
				if (ignoredColliderLayers.Contains(col.gameObject.layer))
				{
					continue;
				}
				ObjectId component = col.GetComponent<ObjectId>();
				// Colliders without an ObjectId or outside the whitelist are disabled and
				// recorded; whitelisted ones are enabled but not recorded, so restoring leaves
				// them enabled.
				if (component == null || !whitelistedObjectIds.Contains(component.Id))
				{
					changedColliders.Add(col, new bool[2]
					{
						col.enabled,
						false
					});
					col.enabled = false;
				}
				else
				{
					col.enabled = true;
				}
			}
		}

		private void BlacklistCollidersByObjectId(Collider[] colliders, HashSet<string> blacklistedObjectIds)
		{
			for (int i = 0; i < colliders.Length; i++)
			{
				Collider item = colliders[i];
				if (ignoredColliderLayers.Contains(item.gameObject.layer))
				{
					continue;
				}
				ObjectId component = item.GetComponent<ObjectId>();
				// Unlike the whitelist, colliders without an ObjectId are left untouched here.
				if (component != null && blacklistedObjectIds.Contains(component.Id))
				{
					changedColliders.Add(item, new bool[2]
					{
						item.enabled,
						false
					});
					item.enabled = false;
				}
			}
		}

		public void WhitelistCollidersByBuildingId(string[] whitelist)
		{
			ReturnCollidersToPreviousState();
			// All colliders are disabled first, then each found building re-enables its own;
			// unknown building ids are skipped.
			DisableAllColliders();
			for (int i = 0; i < whitelist.Length; i++)
			{
				BaseBuilding building = BuildingManager.GetBuilding(whitelist[i]);
				if (!(building == null))
				{
					building.EnableColliders();
				}
			}
			// Set after the colliders change and cleared by ReturnCollidersToPreviousState.
			handlesBuildingSelection = true;
		}

		public void WhitelistCollidersByShopItemId(string[] whitelist)
		{
			DisableAllColliders();
			PlaceableShop placeableShop = WorldUI.Instance.PlaceableShop;
			if (!(placeableShop == null))
			{
				for (int i = 0; i < whitelist.Length; i++)
				{
					PlaceableShopItem shopItemById = placeableShop.GetShopItemById(whitelist[i]);
					if (!(shopItemById == null))
					{
						Collider component = shopItemById.GetComponent<Collider>();
						if (!(component == null))
						{
							// A collider already recorded keeps its first entry, whose stored
							// values then govern its restoring.
							if (!changedColliders.ContainsKey(component))
							{
								changedColliders.Add(component, new bool[2]
								{
									component.enabled,
									true
								});
							}
							component.enabled = true;
						}
					}
				}
			}
		}

		private HashSet<string> MapIds(List<string> ids, bool isWhitelist = true)
		{
			HashSet<string> hashSet = new HashSet<string>();
			if (isWhitelist)
			{
				// Blacklists leave out the default ids, so those objects can still be blacklisted.
				hashSet.UnionWith(defaultWhitelistedObjectIds);
			}
			if (ids != null)
			{
				for (int i = 0; i < ids.Count; i++)
				{
					// All whitespace is removed, so " ab c " becomes "abc".
					string text = Regex.Replace(ids[i], "\\s+", string.Empty);
					if (!hashSet.Contains(text))
					{
						hashSet.Add(text);
					}
				}
			}
			return hashSet;
		}

		public void ReturnCollidersToPreviousState()
		{
			foreach (Collider key in changedColliders.Keys)
			{
				if (key != null)
				{
					bool oldEnabled = changedColliders[key][0];
					bool newEnabled = changedColliders[key][1];
					// A collider is restored only while it still holds the value this action set;
					// one changed elsewhere since then is left as it is.
					if (key.enabled == newEnabled)
					{
						key.enabled = oldEnabled;
					}
				}
			}
			// Clearing the records means a second call changes nothing.
			changedColliders.Clear();
			handlesBuildingSelection = false;
		}

		private void OnCommandChainComplete(CommandChain commandChain)
		{
			// Completing only while this action is the current state avoids ending it beneath a
			// pushed state.
			if (stateMachine.CurrentState == this)
			{
				Complete();
			}
			else
			{
				completeOnResume = true;
			}
		}
	}
}
