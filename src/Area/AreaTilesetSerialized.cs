using System.Collections.Generic;
using UnityEngine;

namespace Area
{
    /// <summary>
    /// The saved form of an AreaTileset: its settings, with the interior named by its ID (-1 for none)
    /// and without the block definitions, which are rebuilt on load.
    /// </summary>
    [System.Serializable]
    public class AreaTilesetSerialized
    {
        public int id;
        public string name;
        public bool destructible;
        public float hardness = 1.0f;
        public int idOfInterior = -1;
        public Dictionary<int, string> materialOverlays;
        public Dictionary<int, string> groupIdentifiers;
        public List<AreaTilesetNavOverride> navOverrides;
        public Dictionary<int, AreaTilesetNavRestriction> navRestrictions;
        public string sfxNameImpact;
        public string fxNameHit;
        public string fxNameStep;
        public string fxNameExplosion;
        public List<int> propIDDebrisClumps;
        public int propIDDebrisPile;
        public Vector4 primaryColor;
        public Vector4 secondaryColor;
    }
}
