/*
 * Plays a two-stage combat title card: first a time panel, then a location panel, each driven by a
 * LeanTween value tween from 0 to 1 on tweenObject. Setup stores the four strings, writes them
 * into the labels, derives the final line offsets and background widths from the label widths, and
 * then calls TryEntry, which starts the sequence. When the time tween completes, ContinueAnimation
 * swaps the time panel for the location panel and starts a second tween. When that tween
 * completes, EndAnimation calls TryExit, which cancels any tween still running on tweenObject.
 */
using PhantomBrigade.Data;

using UnityEngine;
using Sirenix.OdinInspector;

namespace PhantomBrigade
{
    public class CIViewCombatTitle : CIView
    {
        /// <summary>
        /// Set in Awake, so it refers to the most recently awakened instance.
        /// </summary>
        public static CIViewCombatTitle ins;

        private static bool IsSafe() => ins != null && Application.isPlaying;

        // -- Info

        [DisableInPrefabs]
        private string timeDay = "Day 7";

        [DisableInPrefabs]
        private string timeHoursMinutes = "9:36";

        [DisableInPrefabs]
        private string locationName = "Granite-142";

        [DisableInPrefabs]
        private string locationType = "Military base";

        // -- Time

        [FoldoutGroup("Time", false)]
        public GameObject tweenObject;

        [FoldoutGroup("Time", false)]
        public AnimationCurve timeCurve;

        [FoldoutGroup("Time")]
        public float timeDuration;

        /// <summary>
        /// Letter spacing of the hours-minutes label: x at tween value 0, y at value 1.
        /// </summary>
        [FoldoutGroup("Time")]
        public Vector2 timeLabelSpacing = new Vector2(24f, 2f);

        /// <summary>
        /// Setup adds half the hours-minutes label width to both components, so x is the line
        /// distance at the start of the tween and y at the end.
        /// </summary>
        [FoldoutGroup("Time")]
        public Vector2 timeLineOffsets = new Vector2(256f, 28f);

        [FoldoutGroup("Time")]
        public Vector2 timeBackgroundWidths = new Vector2(128f, 256f);

        [FoldoutGroup("Time/Panel", false)]
        public UIPanel timePanel;

        [FoldoutGroup("Time/Panel", false)]
        public UIHideable timeHideable;

        [FoldoutGroup("Time/Panel", false)]
        public UILabel timeLabelDay;

        [FoldoutGroup("Time/Panel", false)]
        public UILabel timeLabelHoursMinutes;

        [FoldoutGroup("Time/Panel", false)]
        public System.Collections.Generic.List<UISprite> timeSpriteLines;

        [FoldoutGroup("Time/Panel", false)]
        public System.Collections.Generic.List<UISprite> timeSpriteBackgrounds;

        /// <summary>
        /// Only Setup writes these and both tween callbacks read them, so they stay (0,0) until
        /// Setup has run.
        /// </summary>
        private Vector2 timeLineOffsetsFinal;
        private Vector2 timeBackgroundWidthsFinal;

        // -- Location

        [FoldoutGroup("Location", false)]
        public AnimationCurve locationCurve;

        [FoldoutGroup("Location")]
        public float locationDuration;

        [FoldoutGroup("Location")]
        public Vector2 locationLabelSpacing = new Vector2(32f, 2f);

        /// <summary>
        /// Only y is used in Setup, where it is added to half the name label width as the base for
        /// the location line offsets and background widths.
        /// </summary>
        [FoldoutGroup("Location")]
        public Vector2 locationLabelOffsets = new Vector2(64f, 32f);

        [FoldoutGroup("Location")]
        public Vector2 locationLineOffsets = new Vector2(256f, 28f);

        [FoldoutGroup("Location")]
        public Vector2 locationBackgroundWidths = new Vector2(128f, 256f);

        [FoldoutGroup("Location/Panel", false)]
        public UIPanel locationPanel;

        [FoldoutGroup("Location/Panel", false)]
        public UIHideable locationHideable;

        [FoldoutGroup("Location/Panel", false)]
        public UILabel locationLabelName;

        [FoldoutGroup("Location/Panel", false)]
        public UILabel locationLabelType;

        [FoldoutGroup("Location/Panel", false)]
        public System.Collections.Generic.List<UISprite> locationSpriteLines;

        [FoldoutGroup("Location/Panel", false)]
        public System.Collections.Generic.List<UISprite> locationSpriteBackgrounds;

        /// <summary>
        /// Derived in Setup from locationLabelOffsets.y and the name label width; AnimateLocation
        /// reads them on every tween update.
        /// </summary>
        private Vector2 locationLineOffsetsFinal;
        private Vector2 locationBackgroundWidthsFinal;

        protected override void Awake()
        {
            base.Awake();
            ins = this;
        }

        protected override void Start()
        {
            base.Start();
        }

        public override void TryEntry()
        {
            // While already entered, a repeated call neither re-enters nor restarts the animation.
            if (entered) { return; }
            base.TryEntry();

            StartAnimation();   
        }

        public override void TryExit(System.Action callbackOnComplete = null)
        {
            if (!entered) { return; }
            base.TryExit(callbackOnComplete);

            // Stops any tween on tweenObject, so leaving partway through the sequence stops
            // further panel updates.
            LeanTween.cancelIfTweening(tweenObject);
        }

        public void Setup(string timeDay, string timeHoursMinutes, string locationName, string locationType)
        {
            // Kept so the Test button can replay the last shown values.
            this.timeDay = timeDay;
            this.timeHoursMinutes = timeHoursMinutes;
            this.locationName = locationName;
            this.locationType = locationType;

            timeLabelDay.text = timeDay;
            timeLabelHoursMinutes.text = timeHoursMinutes;
            // Example: a hours-minutes label 100 wide gives 50, so offsets (256,28) become
            // (306,78) and widths (128,256) become (178,306); lines slide inward while backgrounds
            // widen.
            float timeCenterOffset = timeLabelHoursMinutes.width * 0.5f;
            timeLineOffsetsFinal = new Vector2(timeCenterOffset + timeLineOffsets.x, timeCenterOffset + timeLineOffsets.y);
            timeBackgroundWidthsFinal = new Vector2(timeCenterOffset + timeBackgroundWidths.x, timeCenterOffset + timeBackgroundWidths.y);

            locationLabelName.text = locationName;
            locationLabelType.text = locationType;
            // Example: a name label 200 wide with locationLabelOffsets.y 32 gives 132, so line
            // offsets become (388,160) and background widths (260,388).
            float locationNamePanelOffsetRaw = locationLabelOffsets.y + (locationLabelName.width / 2);
            locationLineOffsetsFinal = new Vector2(locationNamePanelOffsetRaw + locationLineOffsets.x, locationNamePanelOffsetRaw + locationLineOffsets.y);
            locationBackgroundWidthsFinal = new Vector2(locationNamePanelOffsetRaw + locationBackgroundWidths.x, locationNamePanelOffsetRaw + locationBackgroundWidths.y);

            // The labels and derived values are set before entry, so the first tween update
            // already uses the new text widths.
            TryEntry();
        }

        private void ResetAnimation()
        {
            LeanTween.cancelIfTweening(tweenObject);
            // Both panels are hidden first, so a restart always begins with neither panel showing.
            timeHideable.SetVisible(false, true);
            locationHideable.SetVisible(false, true);
        }

        private void StartAnimation()
        {
            ResetAnimation();
            
            // AnimateTime receives each eased value; ignoring time scale keeps the card playing at
            // its set duration whatever the game time scale is.
            var state = LeanTween.value(tweenObject, 0f, 1f, timeDuration);
            state.setEase(timeCurve);
            state.setOnUpdate(AnimateTime);
            state.setIgnoreTimeScale(true);
            state.setOnComplete(ContinueAnimation);

            timeHideable.SetVisible(true);
        }

        // -- Sequence

        private void AnimateTime(float value)
        {
            foreach (var line in timeSpriteLines)
            {
                var trans = line.transform;
                Vector3 pos = trans.localPosition;
                // Each line keeps to its own side of the centre by the sign of its current x; a
                // line at exactly 0 is moved to the negative side.
                float dir = pos.x > 0f ? 1f : -1f;

                // position is finalized after the frame so decouple sizing from positions which could result in weird issues
                float offset = Mathf.Lerp(timeLineOffsetsFinal.x, timeLineOffsetsFinal.y, value) * dir;
                trans.localPosition = new Vector3(offset, pos.y, 0f);
            }

            foreach (var line in timeSpriteBackgrounds)
            {
                float width = Mathf.Lerp(timeBackgroundWidthsFinal.x, timeBackgroundWidthsFinal.y, value);
                // The derived width is rounded because the sprite width is an integer; at value
                // 0.5, widths (178,306) give 242.
                line.width = Mathf.RoundToInt(width);
            }

            timeLabelHoursMinutes.floatSpacingX = Mathf.Lerp(timeLabelSpacing.x, timeLabelSpacing.y, value);     
            // Both time labels fade in together as the tween value goes from 0 to 1.
            timeLabelHoursMinutes.alpha = timeLabelDay.alpha = value;
        }

        private void ContinueAnimation()
        {
            LeanTween.cancelIfTweening(tweenObject);

            // The time panel is hidden as the location panel is shown, so the two stages appear
            // one after the other rather than together.
            timeHideable.SetVisible(false);
            locationHideable.SetVisible(true);

            // Same pattern as the time stage, using the location duration, curve and update
            // callback; its completion closes the view.
            var state = LeanTween.value(tweenObject, 0f, 1f, locationDuration);
            state.setEase(locationCurve);
            state.setOnUpdate(AnimateLocation);
            state.setIgnoreTimeScale(true);
            state.setOnComplete(EndAnimation);
        }

        private void AnimateLocation(float value)
        {
            foreach (var line in locationSpriteLines)
            {
                var trans = line.transform;
                Vector3 pos = trans.localPosition;
                float dir = pos.x > 0f ? 1f : -1f;

                // position is finalized after the frame so decouple sizing from positions which could result in weird issues
                float offset = Mathf.Lerp(locationLineOffsetsFinal.x, locationLineOffsetsFinal.y, value) * dir;
                trans.localPosition = new Vector3(offset, pos.y, 0f);
            }

            foreach (var line in locationSpriteBackgrounds)
            {
                float width = Mathf.Lerp(locationBackgroundWidthsFinal.x, locationBackgroundWidthsFinal.y, value);
                line.width = Mathf.RoundToInt(width);
            }

            float typeOffsetDir = Mathf.Lerp(locationLabelOffsets.x, locationLabelOffsets.y, value);
            var typeLabelTrans = locationLabelType.transform;
            Vector3 typeLabelPos = typeLabelTrans.localPosition;

            locationLabelName.floatSpacingX = Mathf.Lerp(locationLabelSpacing.x, locationLabelSpacing.y, value);
            // Both location labels fade in together with the tween value.
            locationLabelName.alpha = locationLabelType.alpha = value;
        }

        private void EndAnimation()
        {
            // Leaving the view is the last step of the sequence.
            TryExit();
        }

        [Button("Test")]
        private void Test()
        {
            // Inspector button that replays the card with the stored strings, only when the view
            // is not already entered.
            if (!entered)
            {
                Setup(timeDay, timeHoursMinutes, locationName, locationType);
                TryEntry();
            }
        }
    }
}
