using System;
using System.Collections.Generic;
using System.Diagnostics;

using Unity.Mathematics;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using UnityEngine.Serialization;

using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace PhantomBrigade.Data
{
    public class TextureGroupAtlas
    {
        public Texture2D textureCombined;

        public Texture2D[] texturesPacked;

        /// <summary>
        /// One rect per entry in texturesPacked, matched by index; both arrays must stay the same
        /// length.
        /// </summary>
        public Rect[] rectsPacked;

        /// <summary>
        /// Gap between packed textures in pixels.
        /// </summary>
        public int padding = 2;

        public bool forceSquare = true;

        public bool uiAtlasMerge;
    }

    public class UIAtlasSpriteLink
    { 
        public Texture2D texture;

        public UISpriteData spriteData;
    }

    public class TextureGroup
    {
        public string folderName = string.Empty;

        /// <summary> Assumed dimensions of most individual textures in this group if needed for atlasing </summary>
        public Vector2Int requiredDimensions = new Vector2Int(0, 0);

        /// <summary>
        /// Key subsection that identifies textures, typically tail end of the file path but assembled based on needs of each texture manager in RefreshTextureKeys
        /// Finalized keys should be exposed through this list and NOT used to index into the textures dictionary directly (would bypass requested key caching)
        /// </summary>
        public List<string> textureKeysExposed = new List<string>();

        /// <summary>
        /// Parallel to textureKeysExposed but for use inside the group; callers outside should go
        /// through the exposed list so key caching is not bypassed.
        /// </summary>
        public List<string> textureKeysInternal;

        public HashSet<string> textureKeysOpaque;

        /// <summary>
        /// Sorted by key, so enumerating textures gives a stable, ordinal-independent order across
        /// loads.
        /// </summary>
        public SortedDictionary<string, Texture2D> textures = new SortedDictionary<string, Texture2D>();

        /// <summary> Largest filesize seen in the group for requestable textures, tracked to improve loading performance </summary>
        public int requiredFilesize;

        public TextureGroupAtlas atlas;

        /// <summary>
        /// Set once opacity has been evaluated, so textureKeysOpaque is only meaningful when this
        /// is true.
        /// </summary>
        public bool opacityChecked;
    }
}
