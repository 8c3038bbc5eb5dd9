/*
 * Provides static entry points for spawning popups on the shared popup layer; SharedPopupType
 * holds the popup keys. AddPopup forwards a key and position to the base popup logic. The mouse
 * variant uses the cursor position, unanchored. The widget variant converts the widget's
 * bottom-left corner, top-right corner and center into this view's local space, adds an offset,
 * and spawns up to three popups with a shared delay.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;

public class SharedPopupType
{
    public const string cornerLeftBottomV0 = "corner_lb_v0";
    public const string cornerRightTopV0 = "corner_rt_v0";

    public const string cornerLeftBottomV1 = "corner_lb_v1";
    public const string cornerRightTopV1 = "corner_rt_v1";

    public const string centerV0 = "center_v0";
    public const string centerV1 = "center_v1";
}

public class CIViewSharedPopups : CIViewPopups
{
    public static CIViewSharedPopups ins;

    private static bool IsSafe()
    {
        return (ins != null && Application.isPlaying);
    }

    protected override void Awake()
    {
        base.Awake();

        ins = this;
    }

    public static void AddPopup(string key, bool anchored, Vector3 position = default(Vector3), OverworldEntity entityOverworld = null, CombatEntity entityCombat = null)
    {
        // Does nothing outside play mode or before an instance has registered in Awake.
        if (!Application.isPlaying || ins == null)
            return;

        ins.AddPopupBase(key, anchored, position, entityOverworld, entityCombat);
    }

    public static void AddPopupOnMouse(string key)
    {
        // The mouse position comes from CIViewLoader's root, and the popup is placed there
        // unanchored.
        Vector3 mousePos = UIHelper.GetMousePosition(CIViewLoader.ins.root);
        AddPopup(key, false, mousePos, null, null);
    }

    public static void AddPopupOnWidget(UIWidget widget, Vector3 offset = default(Vector3), float delay = 0f, string keyCenter = null, string keyCornerLB = null, string keyCornerRT = null)
    {
        if (!Application.isPlaying || ins == null || widget == null)
            return;

        var trans = ins.transform;

        // Corners are computed only when at least one corner key is given.
        if (!string.IsNullOrEmpty(keyCornerRT) || !string.IsNullOrEmpty(keyCornerLB))
        {
            var cornersWorld = widget.worldCorners;
            // World corners are converted into this view's local space, so popups line up with the
            // widget whatever its parent.
            Vector3 cornerLBLocal = trans.InverseTransformPoint(cornersWorld[(int)UICornerIndex.BottomLeft]);
            Vector3 cornerRTLocal = trans.InverseTransformPoint(cornersWorld[(int)UICornerIndex.TopRight]);

            // The same offset is applied to both corners and to the center.
            cornerLBLocal += offset;
            cornerRTLocal += offset;

            if (!string.IsNullOrEmpty(keyCornerLB))
            {
                ins.AddPopupBase(keyCornerLB, false, cornerLBLocal, delay: delay);
            }

            if (!string.IsNullOrEmpty(keyCornerRT))
            {
                ins.AddPopupBase(keyCornerRT, false, cornerRTLocal, delay: delay);
            }
        }

        // The center popup is independent of the corner popups; all three can spawn from a single
        // call.
        if (!string.IsNullOrEmpty(keyCenter))
        {
            Vector3 centerWorld = widget.worldCenter;
            Vector3 centerLocal = trans.InverseTransformPoint(centerWorld);
            centerLocal += offset;
            ins.AddPopupBase(keyCenter, false, centerLocal, delay: delay);
        }
    }
}
