/*
 * Loads a command-set asset at initialization, registers it under the "global" category, and runs
 * named command sets by queueing a command-chain action on the current world state. Init wraps
 * LoadAsset in an async task, and the asset-load callback fills the category map, so RunCommandSet
 * by category finds nothing until loading has answered. Dispose unloads the asset by its load id
 * and clears the map.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.AsyncTasks;
using Core.AssetManager;
using gs.log;
using Kitty.DataModel;
using Kitty.GameStates;
using Kitty.GameStates.World;
using Kitty.Services;
using Kitty.GameStates.World.Actions;

namespace Kitty.Command
{
	public class DefaultGlobalCommandManager : IGlobalCommandManager, IDisposable, IInitializable
	{
		private const string ASSET_KEY = "global-commands";
		private const string GLOBAL_COMMANDS_CATEGORY = "global";

		private AssetLoadProxy proxy;
		private Dictionary<string, CommandSetScriptableObject> dataMap = new Dictionary<string, CommandSetScriptableObject>();
		
		public DefaultGlobalCommandManager() { }
		
		/// <summary>
		/// The enumerator yields nothing itself; complete or error is invoked later from the asset
		/// manager's success or failure callback.
		/// </summary>
		protected virtual IEnumerator LoadAsset(Action complete, Action<AsyncTaskError> error)
		{
			proxy = AssetManager.Instance.LoadAssetAsync(ASSET_KEY, (result) => {
				
				var commandSetSO = AssetManager.Instance.Get<CommandSetScriptableObject>(ASSET_KEY);
				RegisterCommandSet(GLOBAL_COMMANDS_CATEGORY, commandSetSO);
				if (complete != null) complete();
			}, 
			(err) => {
				if (error != null) error(new AsyncTaskError("Missing Global Command Data", 5, null));
			});
			
			yield break;
		}
		
		public IAsyncTask Init()
		{
			return new GenericAsyncTask(LoadAsset);
		}
		
		public void Dispose()
		{
			if(proxy != null)
			{
				AssetManager.Instance.UnloadAssets(proxy.LoadId);
			}
			dataMap.Clear();
		}
		
		public void RegisterCommandSet(string category, CommandSetScriptableObject data)
		{
			// Registering the same category again replaces the earlier set.
			dataMap[category] = data;
		}
		
		/// <summary>
		/// Returns false, and reports false to complete, when the list is empty or the current
		/// state is not a WorldState; otherwise it queues the chain, returns true, and reports true
		/// when the chain completes.
		/// </summary>
		public bool RunCommandSet(List<object> commandSet, string uniqueId, Action<bool> complete = null)
		{
			if(commandSet == null || commandSet.Count == 0)
			{
				if(complete != null)
					complete(false);
				return false;
			}
			
			var worldState = KittyGameStateController.Instance.CurrentState as WorldState;
			if(worldState == null)
			{
				if(complete != null)
					complete(false);
				return false;
			}
			
			var cmdData = new PropertyContainer("uniqueid", uniqueId, "chaindatakey", commandSet);
			var chainAction = new CommandChainExecutionAction();
			if(complete != null)
			{
				Action<State<WorldState>> actionCompleteCallback = null;
				// The delegate is declared before it is assigned so the lambda can unsubscribe
				// itself on the first completion and report true only once.
				actionCompleteCallback = (obj) =>
				{
					chainAction.OnComplete -= actionCompleteCallback;
					complete(true);
				};
				chainAction.OnComplete += actionCompleteCallback;
			}
			worldState.QueueAction(chainAction, cmdData, false, true);
			
			return true;
		}
		
		public bool RunCommandSet(string category, string commandSetId, Action<bool> complete = null)
		{
			// Category "global" and id "intro" give the unique id "global_intro".
			string uniqueId = string.Format("{0}_{1}", category, commandSetId);
			return RunCommandSet(GetCommandSet(category, commandSetId), uniqueId, complete);
		}
		
		/// <summary>
		/// Returns null for an unknown category; otherwise it returns the set's own result, which
		/// is null for an unknown id.
		/// </summary>
		public List<object> GetCommandSet(string category, string commandSetId)
		{
			if(!dataMap.ContainsKey(category))
			{
				return null;
			}
			
			return dataMap[category].GetCommandSet(commandSetId);
		}
	}
}
