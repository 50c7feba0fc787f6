/*
 * A Unity asset that stores a visited town's world state as JSON text. WorldStateData parses it on
 * first read and caches the object, and InjectOrderData writes order entries into that cached
 * object.
 */
using UnityEngine;
using System;
using gs;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "newNPCTown", menuName = "Kitty/NPCVisit", order = 1)]
[Serializable]
public class NPCVisit : ScriptableObject {
	public const string ASSET_ID = "npcTown";

	[SerializeField] private string worldState;
	private object cachedWorldStateData;
	
	public string WorldState { get { return worldState; } }

	public object WorldStateData {
		get {
			// A null parse result is not cached, so the text is parsed again on the next read.
			if (cachedWorldStateData == null) {
				cachedWorldStateData = gs.data.JSON.Parse<object>(worldState);
			}
			return cachedWorldStateData;
		}
	}

	public void InjectOrderData(Dictionary<string, object> OrderData) {
		object world = this.WorldStateData;

		// Later reads of WorldStateData see these values because they change the cached object,
		// not the text.
		foreach (string key in OrderData.Keys) {
			gs.data.Data.Set<object>(world, key, OrderData[key]);
		}
	}
}
