/*
 * Keeps an inspector-editable list of SpriteData entries and writes it into the UISpriteCollection
 * assigned to s. Refresh clears the collection, then adds each entry keyed by its list index, so
 * reordering changes keys and removed entries disappear. Nothing updates on its own; Refresh must
 * be called after edits. RequireComponent ensures the component exists but does not fill in s.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Sirenix.OdinInspector;

[RequireComponent(typeof(UISpriteCollection))]
public class UISpriteCollectionControl : MonoBehaviour
{
    public SortedDictionary<int, UISpriteCollection.Sprite> spritesInternal
    {
        get
        {
            // Null when no collection is assigned, so callers must check the result.
            if (s == null)
                return null;
            else
                return s.mSprites;
        }
    }

    public UISpriteCollection s;
    public List<SpriteData> sprites;

    public void Refresh()
    {
        // Leaves everything untouched when the collection is unassigned.
        if (s == null)
            return;
        
        s.Clear();

        for (int i = 0; i < sprites.Count; i++)
        {
            var data = sprites[i];
            // The key is the list index, not anything stored in the entry.
            s.AddSprite(i, data.spriteName, data.pos, data.width, data.height, data.color, data.pivot, data.rot, data.type, data.flip, data.fillAmount, data.fillDirection, data.fillInvert, data.enabled);
        }
    }

    [System.Serializable]
    public class SpriteData
    {
        /// <summary>
        /// The defaults describe an enabled, opaque white 16x16 "rect_fill" simple sprite, fully
        /// filled, unflipped and unrotated.
        /// </summary>
        public bool enabled = true;
        public string spriteName = "rect_fill";
        public Vector2 pos;
        public float width = 16f;
        public float height = 16f;
        public Color32 color = UtilityColor.WithAlpha(Color.white, 1f);
        public float rot = 0f;

        public Vector2 pivot;
        public UIBasicSprite.Type type = UIBasicSprite.Type.Simple;
        public UIBasicSprite.Flip flip = UIBasicSprite.Flip.Nothing;
        public float fillAmount = 1f;
        public UIBasicSprite.FillDirection fillDirection;
        public bool fillInvert = false;
    }
}
