/*
 * Holds inspector-assigned references for one unit's overlay: status, landing and equipment
 * widgets, status markers, and a set of per-socket integrity and barrier bars. Apart from the
 * LinkForSocket type and one field initializer it holds no logic.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
public class CIHelperOverlayUnit : MonoBehaviour
{
    public UIPanel panel;
    /// <summary>
    /// Unity does not serialize Dictionary fields, so this starts as a new empty map on each
    /// instance and cannot be filled in the inspector, unlike the serialized links list.
    /// </summary>
    public Dictionary<string, LinkForSocket> linksPerSocket = new Dictionary<string, LinkForSocket>();

    public CIButton button;
    public CIWorldAnchor anchor;
    public UIWidget friendlyHint;

    public List<LinkForSocket> links;

    public UIWidget widgetStatus;
    public UILabel labelUnitRole;
    public CIBar barPilotHealth;
    public UILabel labelSummaryDamage;
    public UILabel labelSummaryOther;

    public UIWidget widgetLanding;
    public UILabel labelLandingCountdown;

    public GameObject holderEquipment;
    public UISprite spriteEquipmentPrimary;
    public UISprite spriteEquipmentSecondary;
    public UISprite spriteWeightClass;
    public UISprite spriteWeightClassBackground;
    public UISprite spriteUnitType;
    public UISprite spriteUnitTypeBackground;
    public bool showIconOnHover;

    public UIWidget widgetDistant;
    public UIWidget widgetPriority;
    public UIWidget widgetCrash;
    public UIWidget widgetUnknown;
    public UISpriteCollection spriteCollectionStatus;

    public GameObject holderNonReplayed;

    /// <summary>
    /// Runtime-only value that is not saved with the prefab.
    /// </summary>
    [System.NonSerialized] public float distanceSqr;

    /// <summary>
    /// Groups the bars for one socket; when valueLabelsUsed is set, the two value labels give the
    /// integrity and barrier values as text next to their bars.
    /// </summary>
    [System.Serializable]
    public class LinkForSocket
    {
        public string socket;
        public CIBar barIntegrity;
        public CIBar barBarrier;
        public bool valueLabelsUsed;
        public UILabel valueLabelIntegrity;
        public UILabel valueLabelBarrier;
    }


}
