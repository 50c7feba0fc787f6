/*
 * Holds the serialized setup of the state machine (a default state name, state definitions and
 * allowed transition class names) and turns it into lookups after Unity deserializes it.
 * OnAfterDeserialize resolves each class name to a type, test-creates one instance and fills the
 * maps read by InstantiateState, InstantiateTransition and GetGameStateDef. Any failure clears
 * IsValid, which the controller checks before starting. The Add and Remove methods copy the
 * serialized arrays into resized ones and keep the default state and the per-state transition
 * lists consistent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
	[System.Serializable]
	public class GameStateTransitionDef
	{
		public string StateName;
		public string ClassName;

		public GameStateTransitionDef() {}

		public GameStateTransitionDef(string stateName, string className)
		{
			StateName = stateName;
			ClassName = className;
		}
	}

	/// <summary>
	/// CreateAssetMenu lets this asset be created from the editor's create menu.
	/// </summary>
	[CreateAssetMenu]
	public class GameStateControllerDef : ScriptableObject, ISerializationCallbackReceiver
	{
		/// <summary>
		/// Not serialized, so it is recomputed on every deserialization. It starts true, and any
		/// check there can clear it.
		/// </summary>
		[NonSerialized]
		private bool isValid = true;

		public string DefaultState = string.Empty;
		public GameStateDef[] GameStateDefs = new GameStateDef[0];
		/// <summary>
		/// Each name must resolve through System.Type.GetType to a type that can be created and
		/// cast to BaseGameStateTransition.
		/// </summary>
		public string[] AvailableTransitionClassNames = new string[] { "DefaultGameStateTransition" };

		/// <summary>
		/// The three maps are filled only in OnAfterDeserialize; AddState and the other editing
		/// methods change the arrays but not these maps.
		/// </summary>
		[NonSerialized]
		private Dictionary<string, GameStateDef> gameStateDefMap = new Dictionary<string, GameStateDef>();

		[NonSerialized]
		private Dictionary<string, System.Type> stateTypeMap = new Dictionary<string, System.Type>();

		[NonSerialized]
		private Dictionary<string, System.Type> transitionTypeMap = new Dictionary<string, System.Type>();

		/// <summary>
		/// Appends by copying into an array one longer: 2 definitions become 3, with the new one at
		/// index 2. The default is then re-checked, so the first state added to an empty list
		/// becomes the default.
		/// </summary>
		public void AddState(string name, string stateClassName, string assetKey, string anchorPath, bool cachePrefab)
		{
			GameStateDef[] newGameStateDefs = new GameStateDef[GameStateDefs.Length + 1];

			Array.Copy(GameStateDefs, newGameStateDefs, GameStateDefs.Length);

			newGameStateDefs[newGameStateDefs.Length - 1] = new GameStateDef(name, stateClassName, assetKey, anchorPath, cachePrefab);
			GameStateDefs = newGameStateDefs;

			UpdateDefaultState();
		}

		/// <summary>
		/// Compacts the array by shifting later entries down by the count skipped so far. It then
		/// passes the removed name to RemoveTransition on every remaining definition and re-checks
		/// the default.
		/// </summary>
		public void RemoveState(string name)
		{
			if(!ContainsState(name))
				return;
			
			GameStateDef[] newGameStateDefs = new GameStateDef[GameStateDefs.Length-1];
			int numRemoved = 0;
			for(int i = 0; i < GameStateDefs.Length; i++)
			{
				if(GameStateDefs[i].Name == name)
				{
					numRemoved ++;
					continue;
				}

				newGameStateDefs[i-numRemoved] = GameStateDefs[i];
			}

			GameStateDefs = newGameStateDefs;

			foreach(GameStateDef gameStateDef in GameStateDefs)
			{
				gameStateDef.RemoveTransition(name);
			}

			UpdateDefaultState();
		}

		/// <summary>
		/// Keeps DefaultState if some definition has that name; otherwise it falls back to the
		/// first definition's name, or to an empty string when there are none.
		/// </summary>
		private void UpdateDefaultState()
		{
			if (DefaultState == null)
			{
				DefaultState = string.Empty;
			}

			foreach(GameStateDef gDef in GameStateDefs)
			{
				if(gDef.Name == DefaultState)
				{
					return;
				}
			}

			DefaultState = string.Empty;
			if(GameStateDefs.Length > 0)
			{
				DefaultState = GameStateDefs[0].Name;
			}
		}
		
		public void AddTransition(string className)
		{
			string[] newAvailableTransitionsClassNames = new string[AvailableTransitionClassNames.Length+1];

			Array.Copy(AvailableTransitionClassNames, newAvailableTransitionsClassNames, AvailableTransitionClassNames.Length);

			newAvailableTransitionsClassNames[newAvailableTransitionsClassNames.Length - 1] = className;
			AvailableTransitionClassNames = newAvailableTransitionsClassNames;
		}
		
		/// <summary>
		/// Drops the class name from the list, then removes from every state the transitions that
		/// use that class. Matches are collected first and the rest copied into a shorter array, so
		/// transitions A, B, A with A removed become just B.
		/// </summary>
		public void RemoveAvailableTransition(string className)
		{
			string[] newAvailableTransitionsClassNames = new string[AvailableTransitionClassNames.Length-1];
			int numRemoved = 0;
			for(int i = 0; i < AvailableTransitionClassNames.Length; i++)
			{
				if(AvailableTransitionClassNames[i] == className)
				{
					numRemoved ++;
					continue;
				}

				newAvailableTransitionsClassNames[i-numRemoved] = AvailableTransitionClassNames[i];
			}

			AvailableTransitionClassNames = newAvailableTransitionsClassNames;

			foreach(GameStateDef gameStateDef in GameStateDefs)
			{
				List<GameStateTransitionDef> toRemove = new List<GameStateTransitionDef>();
				foreach(GameStateTransitionDef transitionDef in gameStateDef.Transitions)
				{
					if(transitionDef.ClassName == className)
					{
						toRemove.Add(transitionDef);
					}

				}

				if(toRemove.Count > 0)
				{
					GameStateTransitionDef[] newTransitions = new GameStateTransitionDef[gameStateDef.Transitions.Length - toRemove.Count];
					numRemoved = 0;
					for(int i =0; i < gameStateDef.Transitions.Length; i++)
					{
						if(toRemove.IndexOf(gameStateDef.Transitions[i]) != -1)
						{
							numRemoved ++;
							continue;
						}

						newTransitions[i-numRemoved] = gameStateDef.Transitions[i];
					}

					gameStateDef.Transitions = newTransitions;
				}


			}
		}

		public bool ContainsState(string stateName)
		{
			for (int i = 0; i < GameStateDefs.Length; i++)
			{
				if (GameStateDefs[i].Name == stateName)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Returns null for a class name not registered during deserialization; otherwise it
		/// creates a fresh instance through the parameterless constructor.
		/// </summary>
		public BaseGameState InstantiateState(string stateClassName)
		{
			System.Type stateType;
			if (!stateTypeMap.TryGetValue(stateClassName, out stateType))
			{
				return null;
			}

			return (BaseGameState) Activator.CreateInstance(stateType);
		}

		public BaseGameStateTransition InstantiateTransition(string transitionClassName)
		{
			System.Type transitionType;
			if (!transitionTypeMap.TryGetValue(transitionClassName, out transitionType))
			{
				return null;
			}

			return (BaseGameStateTransition)Activator.CreateInstance(transitionType);
		}

		public GameStateDef GetGameStateDef(string stateName)
		{
			GameStateDef def;
			if (!gameStateDefMap.TryGetValue(stateName, out def))
			{
				return null;
			}

			return def;
		}

		public bool IsValid { get { return isValid; } }

		public void OnBeforeSerialize(){}

		public void OnAfterDeserialize()
		{
			isValid = true;

			if (string.IsNullOrEmpty(DefaultState))
			{
				Logster.LogError("GameStateControllerDef - there is no default state set.");
				isValid = false;
				return;
			}

			if (GameStateDefs == null || GameStateDefs.Length == 0)
			{
				Logster.LogError("GameStateControllerDef - there are no game states.");
				isValid = false;
				return;
			}

			stateTypeMap.Clear();
			gameStateDefMap.Clear();
			foreach (GameStateDef gameStateDef in GameStateDefs)
			{
				System.Type stateType = System.Type.GetType(gameStateDef.StateClassName);
				if (stateType == null)
				{
					Logster.LogError("GameStateControllerDef - state class: " + gameStateDef.StateClassName + " is invalid.");
					isValid = false;
					return;
				}

				// Creating a throwaway instance confirms that the type has a parameterless
				// constructor and casts to BaseGameState.
				BaseGameState instantiatedState = (BaseGameState) Activator.CreateInstance(stateType);
				if (instantiatedState == null)
				{
					Logster.LogError("GameStateControllerDef - state class: " + gameStateDef.StateClassName + " is invalid.");
					isValid = false;
					return;
				}

				// Several states may share one class, so a class name is registered once. State
				// names go through Dictionary.Add, which throws on a repeated name.
				if (!stateTypeMap.ContainsKey(gameStateDef.StateClassName))
				{
					stateTypeMap.Add(gameStateDef.StateClassName, stateType);
				}

				gameStateDefMap.Add(gameStateDef.Name, gameStateDef);
			}

			transitionTypeMap.Clear();
			foreach (string transitionClassName in AvailableTransitionClassNames)
			{
				System.Type transitionType = System.Type.GetType(transitionClassName);
				if (transitionType == null)
				{
					Logster.LogError("GameStateControllerDef - transition type: " + transitionClassName + " is invalid.");
					isValid = false;
					return;
				}

				BaseGameStateTransition transitionInstance = (BaseGameStateTransition)Activator.CreateInstance(transitionType);
				if (transitionInstance == null)
				{
					Logster.LogError("GameStateControllerDef - transition type: " + transitionClassName + " is invalid.");
					isValid = false;
					return;
				}

				transitionTypeMap.Add(transitionClassName, transitionType);
			}
		}
	}
}
