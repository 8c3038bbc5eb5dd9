// Stand-in for NGUI's UIRect: the anchors a rectangle keeps to other objects, its alpha and corners; draws nothing.
using System;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
    public enum AnchorUpdate { OnEnable, OnUpdate, OnStart }

    /// <summary>One edge's anchor: a target, a fraction along the target's span and a pixel offset.</summary>
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        [NonSerialized] public UIRect rect;

        public AnchorPoint() { }

        public AnchorPoint(float relative)
        {
            this.relative = relative;
        }

        public void Set(float relative, float absolute)
        {
            this.relative = relative;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            rect = target != null ? target.GetComponent<UIRect>() : null;
            Set(relative, absolute);
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);
    public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

    public abstract float alpha { get; set; }

    /// <summary>This rect's alpha times the alpha of every panel above it.</summary>
    public virtual float finalAlpha
    {
        get
        {
            UIPanel parentPanel = transform.parent != null ? NGUITools.FindInParents<UIPanel>(transform.parent.gameObject) : null;
            return parentPanel != null ? alpha * parentPanel.finalAlpha : alpha;
        }
    }

    public abstract Vector3[] localCorners { get; }
    public abstract Vector3[] worldCorners { get; }

    public Transform cachedTransform => transform;
    public GameObject cachedGameObject => gameObject;

    public bool isAnchored => leftAnchor.target != null || rightAnchor.target != null || topAnchor.target != null || bottomAnchor.target != null;

    /// <summary>Anchors all four edges to the target's edges with no offset; a null target clears them.</summary>
    public void SetAnchor(Transform target)
    {
        leftAnchor.Set(target, 0f, 0f);
        rightAnchor.Set(target, 1f, 0f);
        bottomAnchor.Set(target, 0f, 0f);
        topAnchor.Set(target, 1f, 0f);
        ResetAndUpdateAnchors();
    }

    public void SetAnchor(GameObject target)
    {
        SetAnchor(target != null ? target.transform : null);
    }

    public void ResetAnchors()
    {
        leftAnchor.rect = leftAnchor.target != null ? leftAnchor.target.GetComponent<UIRect>() : null;
        rightAnchor.rect = rightAnchor.target != null ? rightAnchor.target.GetComponent<UIRect>() : null;
        bottomAnchor.rect = bottomAnchor.target != null ? bottomAnchor.target.GetComponent<UIRect>() : null;
        topAnchor.rect = topAnchor.target != null ? topAnchor.target.GetComponent<UIRect>() : null;
    }

    public void ResetAndUpdateAnchors()
    {
        ResetAnchors();
        UpdateAnchors();
    }

    /// <summary>Places the anchored edges; a rect with no anchors stays as it is.</summary>
    public void UpdateAnchors()
    {
        if (isAnchored)
            OnAnchor();
    }

    protected virtual void OnAnchor() { }

    protected virtual void Update()
    {
        if (updateAnchors == AnchorUpdate.OnUpdate)
            UpdateAnchors();
    }

    /// <summary>
    /// The anchor's target edge position in this rect's parent space: the target rect's span (or the
    /// target's own position when it has no rect), lerped by the relative value, plus the offset.
    /// </summary>
    protected float GetAnchorEdge(AnchorPoint anchor, bool horizontal, float fallback)
    {
        if (anchor.target == null)
            return fallback;
        Transform parent = transform.parent;
        Vector3 min, max;
        if (anchor.rect != null)
        {
            Vector3[] corners = anchor.rect.worldCorners;
            min = corners[0];
            max = corners[2];
        }
        else
        {
            min = max = anchor.target.position;
        }
        if (parent != null)
        {
            min = parent.InverseTransformPoint(min);
            max = parent.InverseTransformPoint(max);
        }
        float from = horizontal ? min.x : min.y;
        float to = horizontal ? max.x : max.y;
        return Mathf.Lerp(from, to, anchor.relative) + anchor.absolute;
    }
}
