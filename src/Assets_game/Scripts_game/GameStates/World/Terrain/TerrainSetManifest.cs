/*
 * Holds an editor-authored list of terrain sets, a list of special terrain sets paired with a
 * terrain state, and a doodad config, and turns them into a nested dictionary/array tree keyed by
 * the public constants. The caller passes in the function that maps each TerrainSet to an asset
 * id, so the manifest never decides how sets are identified.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;



namespace Kitty.GameStates.World.Terrain
{
	[CreateAssetMenu(fileName = "TerrainSetManifest", menuName = "Terrain/Terrain Set Manifest")]
	public class TerrainSetManifest : ScriptableObject
	{
		public const string TERRAIN_SETS_KEY		= "terrainsets";
		public const string SPECIAL_TERRAIN_SETS_KEY	= "specialterrainsets";
		public const string DOODADS_CONFIG_KEY		= "doodads";

		[System.Serializable]
		public class SpecialTerrainSet
		{
			public const string STATE_KEY	= "state";
			public const string SET_KEY	= "set";

			[SerializeField]
			private Kitty.DataModel.Terrain.TerrainState	state;

			[SerializeField]
			private TerrainSet	set;

		
			/// <summary>
			/// The state is written as its integer enum value, and the set as whatever id the
			/// selector returns, which may be null here.
			/// </summary>
			public object ToJson(System.Func<TerrainSet, string> terrainSetAssetIdSelector)
			{
				Dictionary<string, object>	dictionary	= new Dictionary<string, object>();

				dictionary.Add(STATE_KEY, (int)state);
				dictionary.Add(SET_KEY, terrainSetAssetIdSelector(set));

				return dictionary;
			}
		}

		[SerializeField]
		private TerrainSet[]			sets;

		[SerializeField]
		private SpecialTerrainSet[]		specialSets;

		[SerializeField]
		private DoodadConfig			doodads;
		

		public TerrainSet[] Sets
		{
			get { return this.sets; }
		}

		public SpecialTerrainSet[] SpecialSets
		{
			get { return this.specialSets; }
		}

		public DoodadConfig Doodads
		{
			get { return this.doodads; }
		}

		public object ToJson(System.Func<TerrainSet, string> terrainSetAssetIdSelector)
		{
			Dictionary<string, object>	dictionary	= new Dictionary<string, object>();

			// Sets whose selector returns null are left out, so this array can be shorter than
			// sets. Special sets are not filtered this way.
			dictionary.Add(TERRAIN_SETS_KEY, this.sets.Select(set => terrainSetAssetIdSelector(set)).Where(assetId => assetId != null).ToArray());
			dictionary.Add(SPECIAL_TERRAIN_SETS_KEY, this.specialSets.Select(set => set.ToJson(terrainSetAssetIdSelector)).ToArray());
			dictionary.Add(DOODADS_CONFIG_KEY, this.doodads.ToJson());

			return dictionary;
		}
	}
}
