/*
 * Shows a world-anchored marker for a planned melee strike or dash, with angle, range and
 * collision warnings. Start creates a helper transform under the overlay holder for the anchor to
 * follow. OnMeleeChange and OnDashChange move that transform to the impact or end point, enter the
 * view on first use and choose a single warning panel by a fixed priority. OnEnd exits the view.
 * Entering and exiting also switch the deco hoverable's status override on and off, so its look
 * follows the marker's visibility.
 */
using UnityEngine;

using Entitas;
using Sirenix.OdinInspector;

using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Events;

namespace PhantomBrigade
{
    public class CIViewCombatMarkerMelee : CIView
    {
        /// <summary>
        /// Singleton assigned in Awake, before any Start runs.
        /// </summary>
        public static CIViewCombatMarkerMelee ins;

        public CIWorldAnchor anchor;
        public UILabel labelAngle;
        public UILabel labelNominalInfo;
        public UILabel labelWarningCollision;
        public UILabel labelWarningOutOfRange;
        public GameObject holderAngle;
        public GameObject holderNominal;
        public GameObject holderWarningTarget;
        public GameObject holderWarningCollision;
        public GameObject holderWarningRange;
        public CIHoverable hoverableDeco;
        public UISprite spriteIconValid;
        public UISprite spriteIconInvalid;

        private static bool IsSafe()
        {
            return ins != null && Application.isPlaying;
        }

        protected override void Awake()
        {
            base.Awake();
            ins = this;
        }

        protected override void Start()
        {
            base.Start();
            // The anchor follows a fresh GameObject parented to the shared overlay holder, so the
            // marker can be placed in world space by moving that transform.
            anchor.target = new GameObject("UI_Overlay_Melee").transform;
            anchor.target.transform.parent = CIHelperOverlays.targetHolder;
        }

        protected override void UpdateActive()
        {
            base.UpdateActive();
        }

        public override void TryEntry()
        {
            // Guard makes repeated calls no-ops, so the base entry and the override flag are
            // applied once per entry.
            if (entered) return;
            base.TryEntry();
            hoverableDeco.statusOverrideValue = true;
        }

        public override void TryExit(System.Action callbackOnComplete = null)
        {
            // Same guard on exit, so repeated exits do not call the base exit again or touch the
            // override.
            if (!entered) return;
            base.TryExit(callbackOnComplete);
            hoverableDeco.statusOverrideValue = false;
        }

        public void OnMeleeChange(
            Vector3 posVictimImpact, 
            float distance, float rangeMin, float rangeMax, float impactTime, int angle,
            bool targetMissing, bool destinationFloating,
            bool outOfRangeClose, bool outOfRangeFar, bool collisionInDash, bool collisionInStrike)
        {
            // The first update after an exit brings the marker back in without a separate entry
            // call.
            if (!entered)
            {
                TryEntry();
            }

            anchor.target.position = posVictimImpact;
            holderWarningTarget.SetActive(targetMissing);

            holderAngle.SetActive(true);
            // Angle is printed as an integer in degrees.
            labelAngle.text = string.Format("{0}[aa]°", angle);        
            
            // Valid only when none of the failure flags is set; exactly one of the two icons is
            // opaque.
            bool valid = !targetMissing && !outOfRangeClose && !outOfRangeFar && !collisionInDash && !collisionInStrike;
            spriteIconInvalid.alpha = valid ? 0f : 1f;
            spriteIconValid.alpha = valid ? 1f : 0f;
            // Only the first matching problem is shown, in this order: too close, dash collision,
            // too far, strike collision, floating end point; e.g. too far with a strike collision
            // shows only the range warning.
            if (outOfRangeClose)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(true);
                holderWarningCollision.SetActive(false);
                // Example output: "below min. range\n3.2 < 5.0" for a distance of 3.2 and a
                // minimum of 5.
                labelWarningOutOfRange.text = string.Format("below min. range\n{0:F1} < {1:F1}", distance, rangeMin);
            }
            else if (collisionInDash)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(false);
                holderWarningCollision.SetActive(true);
                labelWarningCollision.text = "collision in dash";
            }
            else if (outOfRangeFar)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(true);
                holderWarningCollision.SetActive(false);
                labelWarningOutOfRange.text = string.Format("above max range\n{0:F1} > {1:F1}", distance, rangeMax);
            }
            else if (collisionInStrike)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(false);
                holderWarningCollision.SetActive(true);
                labelWarningCollision.text = "collision in strike";
            }
            else if (destinationFloating)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(true);
                holderWarningCollision.SetActive(false);
                labelWarningOutOfRange.text = "final point\nin the air";
            }
            else
            {
                // With no range or collision problem the nominal panel shows, even when the
                // separate target warning above is active.
                holderNominal.SetActive(true);
                holderWarningRange.SetActive(false);
                holderWarningCollision.SetActive(false);
            }
        }

        public void OnDashChange(Vector3 posEnd, 
            float distance, float rangeMin, float rangeMax, 
            bool outOfRangeClose, bool outOfRangeFar, bool collision)
        {
            if (!entered)
            {
                TryEntry();
            }

            anchor.target.position = posEnd;
            // A dash has no target or angle, so both of those holders are hidden.
            holderWarningTarget.SetActive(false);

            holderAngle.SetActive(false);

            bool valid = !outOfRangeClose && !outOfRangeFar && !collision;
            spriteIconInvalid.alpha = valid ? 0f : 1f;
            spriteIconValid.alpha = valid ? 1f : 0f;
            // Priority here is too close, collision, then too far, with fixed text and no
            // distances.
            if (outOfRangeClose)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(true);
                holderWarningCollision.SetActive(false);
                labelWarningOutOfRange.text = "below min. range";
            }
            else if (collision)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(false);
                holderWarningCollision.SetActive(true);
                labelWarningCollision.text = "collision";
            }
            else if (outOfRangeFar)
            {
                holderNominal.SetActive(false);
                holderWarningRange.SetActive(true);
                holderWarningCollision.SetActive(false);
                labelWarningOutOfRange.text = "above max range";
            }
            else
            {
                holderNominal.SetActive(true);
                holderWarningRange.SetActive(false);
                holderWarningCollision.SetActive(false);
            }
        }

        public void OnEnd()
        {
            // Exits only if the marker is showing, so calling OnEnd repeatedly is harmless.
            if (entered)
            {
                TryExit();
            }
        }
    }
}
