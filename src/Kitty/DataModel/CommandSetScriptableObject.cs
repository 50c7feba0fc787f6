/*
 * Holds parallel arrays of identifiers and JSON command text, and parses the entry whose
 * identifier matches a requested id into a list. Lookups cache the index per id, including misses
 * as -1, so each id is scanned once until Dispose clears the cache.
 */
using UnityEngine;
using System.Collections.Generic;
using Core;
using gs;

namespace Kitty.DataModel
{
	public class CommandSetScriptableObject : ScriptableObject
	{	
		private const int NO_COMMANDS_INDEX = -1;
		
		[SerializeField]
		public string[] Identifiers;
		
		[SerializeField]
		public string[] CommandData;
		
		private Dictionary<string, int> cachedIndexes = new Dictionary<string, int>();
		
		public CommandSetScriptableObject() { }
		
		public void Dispose()
		{
			cachedIndexes.Clear();
		}
		
		public bool HasCommands(string commandSetId)
		{
			// should be this weird, because -1 means no commands here.
			// so if true, there are command sets here
			return GetCommandSetIndex(commandSetId) != NO_COMMANDS_INDEX;
		}
		
		public List<object> GetCommandSet(string commandSetId)
		{
			int index = GetCommandSetIndex(commandSetId);
			if(index != NO_COMMANDS_INDEX)
			{
				// Parses afresh on every call; text that is not a JSON array yields null through
				// the as cast.
				return gs.data.JSON.Parse(CommandData[index]) as List<object>;
			}
			
			return null;
		}
		
		/// <summary>
		/// The first match wins when identifiers repeat; changing Identifiers after a lookup leaves
		/// earlier cached indexes in place.
		/// </summary>
		private int GetCommandSetIndex(string commandSetId)
		{
			int index = NO_COMMANDS_INDEX;
			if(cachedIndexes.TryGetValue(commandSetId, out index))
			{
				return index;
			}
			
			for(int i=0; i<Identifiers.Length; i++)
			{
				if(Identifiers[i] == commandSetId)
				{
					cachedIndexes.Add(commandSetId, i);
					return i;
				}
			}
			
			// if id wasn't found, add notation for no data
			cachedIndexes.Add(commandSetId, -1);
			return NO_COMMANDS_INDEX;
		}
	}
}
