/*
 * Converts tileset definitions between a flat serializable list and a runtime database keyed by
 * ID. The serialized form stores each interior link as an ID, with -1 meaning none. The runtime
 * constructor first builds every tileset and drops duplicate IDs from the source list. It then
 * resolves interior links in a second pass and picks the fallback, road and terrain tilesets by
 * fixed IDs. Collection fields are assigned by reference in both directions, so both forms share
 * the same lists and dictionaries.
 */
using System.Collections.Generic;

using UnityEngine;

namespace Area {
	[System.Serializable]
	public class AreaSpotDamage {
		public int spotIndex;
		public AreaVolumePointState[] configuration;
		public List<GameObject> instances;
	}

	[System.Serializable]
	public class AreaTilesetDatabaseSerialized {
		public List<AreaTilesetSerialized> tilesets;

		public AreaTilesetDatabaseSerialized() { }

		/// <summary>
		/// A null source or null dictionary leaves tilesets null rather than empty. Iterating the
		/// SortedDictionary writes the entries in ascending ID order.
		/// </summary>
		public AreaTilesetDatabaseSerialized(AreaTilesetDatabase source) {
			if(source == null || source.tilesets == null) { return; }

			tilesets = new List<AreaTilesetSerialized>();
			foreach(KeyValuePair<int, AreaTileset> t in source.tilesets) {
				AreaTileset sTilesets = t.Value;

				AreaTilesetSerialized t2 = new AreaTilesetSerialized();
				t2.name = sTilesets.name;
				t2.id = sTilesets.id;
				t2.destructible = sTilesets.destructible;
				t2.hardness = sTilesets.hardness;
				// The object link is flattened to an ID; -1 is the sentinel that the runtime
				// constructor checks before resolving it.
				t2.idOfInterior = sTilesets.interior != null ? sTilesets.interior.id : -1;
				t2.materialOverlays = sTilesets.materialOverlays;
				t2.groupIdentifiers = sTilesets.groupIdentifiers;
				t2.navOverrides = sTilesets.navOverrides;
				t2.navRestrictions = sTilesets.navRestrictions;
				t2.sfxNameImpact = sTilesets.sfxNameImpact;
				t2.fxNameHit = sTilesets.fxNameHit;
				t2.fxNameStep = sTilesets.fxNameStep;
				t2.fxNameExplosion = sTilesets.fxNameExplosion;
				t2.propIDDebrisClumps = sTilesets.propIDDebrisClumps;
				t2.propIDDebrisPile = sTilesets.propIDDebrisPile;
				t2.primaryColor = sTilesets.primaryColor;
				t2.secondaryColor = sTilesets.secondaryColor;
				tilesets.Add(t2);
				Debug.Log("AreaTilesetDatabaseSerialized | Adding new tileset | Name: " + t2.name + " | ID: " + t2.id + " | ID of interior: " + t2.idOfInterior);

			}
		}
	}

	[System.Serializable]
	public class AreaTilesetDatabase {
		public AreaConfigurationData[] configurationDataForBlocks;

		public SortedDictionary<int, AreaTileset> tilesets;
		[HideInInspector] public AreaTileset tilesetTerrain;
		[HideInInspector] public AreaTileset tilesetFallback;
		[HideInInspector] public AreaTileset tilesetRoad;

		public AreaTilesetDatabase() { }

		/// <summary>
		/// A null source or list leaves tilesets and the three fixed tilesets null.
		/// </summary>
		public AreaTilesetDatabase(AreaTilesetDatabaseSerialized source) {

			if(source == null || source.tilesets == null) { return; }

			tilesets = new SortedDictionary<int, AreaTileset>();
			// Walking backwards lets RemoveAt(i) run without shifting entries not yet visited. The
			// last entry for an ID wins: for [A id 5, B id 5], B is added at i=1 and A is removed
			// at i=0.
			for(int i = source.tilesets.Count - 1; i >= 0; i--) {
				AreaTilesetSerialized t = source.tilesets[i];
				AreaTileset t2 = new AreaTileset();
				t2.id = t.id;
				t2.name = t.name;
				t2.destructible = t.destructible;
				t2.hardness = t.hardness;
				// Allocated with 256 null slots; nothing here fills them.
				t2.blocks = new AreaBlockDefinition[256];
				// Reset here because the flag is only set during the interior pass below, after
				// all tilesets exist.
				t2.usedAsInterior = false;
				t2.materialOverlays = t.materialOverlays;
				t2.groupIdentifiers = t.groupIdentifiers;
				t2.navOverrides = t.navOverrides;
				t2.navRestrictions = t.navRestrictions;
				t2.sfxNameImpact = t.sfxNameImpact;
				t2.fxNameHit = t.fxNameHit;
				t2.fxNameStep = t.fxNameStep;
				t2.fxNameExplosion = t.fxNameExplosion;
				t2.propIDDebrisClumps = t.propIDDebrisClumps;
				t2.propIDDebrisPile = t.propIDDebrisPile;
				t2.primaryColor = t.primaryColor;
				t2.secondaryColor = t.secondaryColor;

				if(!tilesets.ContainsKey(t2.id)) { tilesets.Add(t2.id, t2); }
				else {
					Debug.LogWarning("AreaTilesetDatabase | Failed to load tileset " + t.name + " to the library due to collision of its ID with an existing tileset: " + t.id + " | Removing this tileset from future consideration");
					// This edits the caller's list, so the second pass and any later use of the
					// source see one entry per ID.
					source.tilesets.RemoveAt(i);
				}
			}

			// A separate pass is needed because an interior may refer to a tileset that appears
			// anywhere in the list. The indexer on the next line cannot miss, since every
			// remaining entry was added above.
			for(int i = 0; i < source.tilesets.Count; i++) {
				AreaTilesetSerialized data = source.tilesets[i];
				AreaTileset target = tilesets[data.id];

				if(data.idOfInterior != -1) {
					if(tilesets.ContainsKey(data.idOfInterior)) {
						AreaTileset interior = tilesets[data.idOfInterior];
						target.interior = interior;
						// Several tilesets may share one interior; the flag is simply set again
						// each time.
						interior.usedAsInterior = true;
					} else { Debug.LogWarning("AreaTilesetDatabaseSerialized | Failed to find interior tileset ID " + data.idOfInterior + " for tileset " + target.name); }
				}
			}

			// IDs 10, 200 and 150 are fixed lookups. A missing ID only logs a warning and leaves
			// that field null.
			if(tilesets.ContainsKey(10)) { tilesetFallback = tilesets[10]; } else { Debug.LogWarning("AreaTilesetDatabaseSerialized | Failed to find fallback tilset using ID: " + 10); }

			if(tilesets.ContainsKey(200)) { tilesetRoad = tilesets[200]; } else { Debug.LogWarning("AreaTilesetDatabaseSerialized | Failed to find fallback tilset using ID: " + 200); }

			if(tilesets.ContainsKey(150)) { tilesetTerrain = tilesets[150]; } else { Debug.LogWarning("AreaTilesetDatabaseSerialized | Failed to find fallback tilset using ID: " + 150); }

		}
	}

	[System.Serializable]
	public class AreaTileset {
		public int id;
		public string name;
		public bool destructible;
		public float hardness = 1.0f;
		public Dictionary<int, string> materialOverlays;
		public Dictionary<int, string> groupIdentifiers;

		public List<AreaTilesetNavOverride> navOverrides;
		public Dictionary<int, AreaTilesetNavRestriction> navRestrictions;

		/// <summary>
		/// These defaults only hold for tilesets created elsewhere. The deserializing constructor
		/// overwrites every one of them from the serialized data.
		/// </summary>
		public string sfxNameImpact = "impact_bullet_rock";

		public string fxNameHit = "fx_impact_concrete";
		public string fxNameStep = "fx_mech_footstep_concrete";
		public string fxNameExplosion = "fx_environment_explosion";

		public int propIDDebrisPile = 100;
		public List<int> propIDDebrisClumps = new List<int>(new int[] { 103});

		public AreaBlockDefinition[] blocks;
		[HideInInspector] public AreaTileset interior;
		public bool usedAsInterior;

		public Vector4 primaryColor;
		public Vector4 secondaryColor;
	}

}
