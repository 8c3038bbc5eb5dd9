/*
 * Shows short animated popups in a UI layer. There are two kinds: groups of sprites built from a
 * named definition, and text drawn one glyph sprite per character. A popup can be pinned to an
 * overworld or combat entity by projecting its world position through the world and UI cameras.
 * AddPopupBase and AddPopupText each reserve a contiguous block of sprite IDs in the shared sprite
 * collection and queue a process record. Each frame, AnimateAll walks those records, works out
 * progress and position, and passes them through AnimatePopup and AnimateSegment, which write
 * sprite properties; finished records remove their sprites. Text sent with a repeat ID is merged
 * in textRepeats and shown later by Update after a debounce, so CheckSetup must build the key
 * lookups before anything is added.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.DataEditor;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using UnityEngine.Serialization;

#pragma warning disable 0649
public class CIViewPopups : CIView
{
    public bool testPreview = false;
    /// <summary>
    /// Normalized progress that TestStatic passes straight to AnimatePopup as the shared
    /// interpolant; it is not clamped here, so values outside 0..1 reach the curves unchanged.
    /// </summary>
    public float testPreviewProgress = 0f;
    /// <summary>
    /// Multiplies elapsed time for every process. At 2 a popup with timeTotal 1 ends after 0.5 s;
    /// at 0 no process ever reaches timeTotal, so popups stay frozen on their first pose.
    /// </summary>
    public float playbackSpeed = 1f;
    /// <summary>
    /// Definition key used by Test, TestStatic, testSelection and the entity test helpers.
    /// </summary>
    public string testKey = "";
    public string testTextKey = "default";
    /// <summary>
    /// Horizontal pen start for the first glyph of a text popup, before that glyph's center offset
    /// is added; with the default -12 and the fallback center of 6, the first glyph sits at x = -6.
    /// </summary>
    public int textStartOffset = -12;

    /// <summary>
    /// Seconds since the last hit after which Update drops a repeat entry; any negative value turns
    /// removal off, so entries then stay until ClearEverything.
    /// </summary>
    public float textRepeatThresholdRemove = -1f;
    /// <summary>
    /// Debounce measured from the first hit (timeStart), not the latest. Hits at 10.00 and 10.03
    /// are shown together at the first Update after 10.05, because elapsed must be strictly greater
    /// than 0.05.
    /// </summary>
    public float textRepeatThresholdSubmit = 0.05f;
    /// <summary>
    /// Largest gap between a new numeric value and the last merged one that still merges them: with
    /// 5, a 10 followed by a 14 merges (gap 4), while a 10 followed by a 20 starts a new entry.
    /// </summary>
    public float textRepeatValueThreshold = 5f;

    /// <summary>
    /// Sprite store keyed by integer ID; every popup and glyph is one entry in it, addressed as its
    /// process's base ID plus an index.
    /// </summary>
    public UISpriteCollection spriteCollection;
    public List<PopupDefinition> definitions;
    public List<PopupDefinition> textAnimations;
    public List<CharacterSprite> characterSprites;

    /// <summary>
    /// Built from the serialized lists by RefreshDefinitionsLookup; the add and animate paths index
    /// these by key, so a key absent here cannot be shown.
    /// </summary>
    protected Dictionary<string, PopupDefinition> definitionsLookup = new Dictionary<string, PopupDefinition>();
    protected Dictionary<string, PopupDefinition> textAnimationsLookup = new Dictionary<string, PopupDefinition>();
    protected Dictionary<char, CharacterSprite> characterSpriteLookup = new Dictionary<char, CharacterSprite>();
    /// <summary>
    /// Active definition popups; each one points back to its definition through its key, so the
    /// definition must stay in the lookup while the process runs.
    /// </summary>
    private List<PopupProcess> processes = new List<PopupProcess> ();
    /// <summary>
    /// Active text popups; each owns a pooled segment list holding the template segments followed
    /// by one segment per character.
    /// </summary>
    private List<PopupProcessText> processesText = new List<PopupProcessText> ();

    /// <summary>
    /// Recycled segment lists. SubmitTextAnimation pops one, and it is pushed back when the text
    /// process expires or is replaced by a newer repeat.
    /// </summary>
    private Stack<List<PopupNestedSegment>> segmentListPool = new Stack<List<PopupNestedSegment>>();

    /// <summary>
    /// Pool traffic counters, incremented by GetPooledSegmentList and ReleasePooledSegmentList.
    /// </summary>
    private int segmentListsCreated = 0;
    private int segmentListsReturned = 0;
    private int segmentListsReused = 0;

    public bool textRepeatLog = false;
    /// <summary>
    /// With the defaults, Update and LateUpdate both call AnimateAll each frame. Time.unscaledTime
    /// is the same in both passes, so the second pass only changes results where entity or camera
    /// positions moved between them.
    /// </summary>
    public bool animateOnUpdate = true;
    public bool animateOnLateUpdate = true;
    public bool animateOnFixedUpdate = false;
    public bool log = true;

    /// <summary>
    /// One animation template. Its top-level position, rotation, size and color are computed once
    /// per frame and then combined with each segment's own values in AnimateSegment.
    /// </summary>
    [Serializable]
    public class PopupDefinition
    {
        private const string tgTime = "tgPos";
        private const string tgPosition = "tgPos";
        private const string tgRotation = "tgPos";
        private const string tgSize = "tgPos";
        private const string tgColor = "tgPos";

        /// <summary>
        /// Must be non-empty and unique to be registered; of several definitions sharing a key,
        /// only the first is registered.
        /// </summary>
        public string key = "";
        [Min(0.1f)]
        public float timeTotal = 1f;

        /// <summary>
        /// When set, the curve reshapes the shared 0..1 progress before any position, rotation,
        /// size, color or offsetOverTime step reads it.
        /// </summary>
        public bool timeCurveUsed = false;
        public AnimationCurve timeCurve;

        /// <summary>
        /// Rounds the final base position to whole units after the offset and offsetOverTime are
        /// added, so the sprites land on whole pixels.
        /// </summary>
        public bool positionRounded = false;
        /// <summary>
        /// Added to the process position. When positionAnimation is set, the lerp from position to
        /// positionTo is added instead of the constant.
        /// </summary>
        public Vector2 position = new Vector2(0f, 0f);
        public Vector2 positionTo = new Vector2(0f, 0f);

        public bool positionAnimation = false;
        public bool positionCurveUsed = false;
        public AnimationCurve positionCurve;

        public bool rotationAnimation = false;
        public bool rotationCurveUsed = false;
        public AnimationCurve rotationCurve;
        /// <summary>
        /// Used as the absolute top-level rotation; segment rotations are added to it afterwards.
        /// </summary>
        public float rotation = 0f;
        public float rotationTo = 0f;

        /// <summary>
        /// Multiplied componentwise with each segment size, so (1,1) leaves segment sizes as
        /// authored.
        /// </summary>
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 sizeTo = new Vector2(1f, 1f);
        public bool sizeAnimation = false;
        public bool sizeCurveUsed = false;
        public AnimationCurve sizeCurve;

        /// <summary>
        /// Multiplied with each segment color, so white with alpha 1 leaves segment colors
        /// unchanged.
        /// </summary>
        public Color color = Color.white.WithAlpha(1f);
        public Color colorTo = Color.white.WithAlpha(1f);
        public bool colorAnimation = false;
        /// <summary>
        /// When set, the gradient sampled at the shared progress replaces the color-to-colorTo
        /// lerp.
        /// </summary>
        public bool colorGradientUsed = false;
        public Gradient colorGradient;

        /// <summary>
        /// Each segment becomes one sprite whose ID is the process base plus the segment's index,
        /// so reordering the list changes which sprite each segment drives.
        /// </summary>
        public List<PopupNestedSegment> segments = new List<PopupNestedSegment>();
    }
    
    /// <summary>
    /// One sprite inside a popup. Its position and rotation are added to the definition's values,
    /// its size and color are multiplied with them, and its fill stands alone.
    /// </summary>
    [Serializable]
    public class PopupNestedSegment
    {        
        /// <summary>
        /// These four values are handed to AddSprite once at creation and are not animated.
        /// </summary>
        public UIBasicSprite.Type type;
        public UIBasicSprite.Flip flip;
        public UIBasicSprite.FillDirection fillDirection;
        public bool fillInvert;

        [SpriteName(true)]
        public string sprite = "rect_fill";
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        /// <summary>
        /// Segment time window: the shared progress and these two bounds go through
        /// UtilityMath.RemapTo01 to produce the segment's own progress, so one popup can stagger
        /// its segments.
        /// </summary>
        public Vector2 timeRemap = new Vector2(0f, 1f);

        public bool timeCurveUsed = false;
        public AnimationCurve timeCurve;

        /// <summary>
        /// Offset added to the popup's base position; for text glyphs it holds the glyph's place in
        /// the line.
        /// </summary>
        public Vector2 position = new Vector2(0f, 0f);
        public Vector2 positionTo = new Vector2(0f, 0f);
        public bool positionAnimation = false;
        public bool positionCurveUsed = false;
        public AnimationCurve positionCurve;

        public float rotation = 0f;
        public float rotationTo = 0f;
        public bool rotationAnimation = false;
        public bool rotationCurveUsed = false;
        public AnimationCurve rotationCurve;
        
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 sizeTo = new Vector2(1f, 1f);
        public bool sizeAnimation = false;
        public bool sizeCurveUsed = false;
        public AnimationCurve sizeCurve;

        public Color color = Color.white.WithAlpha(1f);
        public Color colorTo = Color.white.WithAlpha(1f);
        public bool colorAnimation = false;
        public bool colorGradientUsed = false;
        public Gradient colorGradient;

        /// <summary>
        /// Fill amount sent to the sprite; the definition has no fill, so this value is not
        /// combined with anything.
        /// </summary>
        public float fill = 1f;
        public float fillTo = 1f;
        public bool fillAnimation = false;
        public bool fillCurveUsed = false;
        public AnimationCurve fillCurve;
        
        /// <summary>
        /// Sets size to the sprite's dimensions from the static atlas; it does nothing if the name
        /// is empty, the atlas has not been cached by setup, or the atlas has no such sprite.
        /// </summary>
        void TryGetSizeAuto()
        {
            if (string.IsNullOrEmpty(sprite) || atlas == null) return;

            var spriteData = atlas.GetSprite(sprite);
            if (spriteData == null) return;

            size = new Vector2(spriteData.width, spriteData.height); 
        }
    }

    /// <summary>
    /// Runtime state of one running definition popup, read each frame by AnimateAll.
    /// </summary>
    [Serializable]
    public class PopupProcess
    {
        /// <summary>
        /// A world point when anchored, projected every frame; otherwise it is used directly as a
        /// local UI position.
        /// </summary>
        public Vector3 position;
        /// <summary>
        /// Constant offset added after projection, in the local UI space of this view.
        /// </summary>
        public Vector2 offset;
        /// <summary>
        /// Scaled by the shared progress and added, so at progress 0.5 half of it is applied.
        /// </summary>
        public Vector2 offsetOverTime;

        /// <summary>
        /// IDUtility.invalidID when the popup follows no entity; otherwise the entity's position is
        /// looked up each frame.
        /// </summary>
        public int entityID;
        /// <summary>
        /// First ID of a block of definition.segments.Count consecutive sprite IDs.
        /// </summary>
        public int spriteIDBase;
        public string key;
        /// <summary>
        /// Unscaled time plus the clamped delay. It can lie in the future, giving a negative
        /// timePassed, which the clamp turns into the popup's starting pose.
        /// </summary>
        public float startTime;
        public bool anchored;

        public bool positionAnimated;
        public float positionAnimationTime;
        public Vector3 positionTarget;
        public Vector3 scaleMultiplier;
    }

    /// <summary>
    /// Like PopupProcess, but it carries its own segment list, because each text popup has a
    /// different number of glyphs.
    /// </summary>
    [Serializable]
    public class PopupProcessText
    {
        public Vector3 position;
        public Vector2 offset;
        public Vector2 offsetOverTime;

        public int entityID;
        public int spriteIDBase;
        public string animationKey;
        /// <summary>
        /// Pooled list: the template segments first, then one per character, in sprite-ID order
        /// from spriteIDBase.
        /// </summary>
        public List<PopupNestedSegment> segments;
        public float startTime;
        public bool anchored;

        public bool positionAnimated;
        public float positionAnimationTime;
        public Vector3 positionTarget;
    }
    
    /// <summary>
    /// A struct, so every change made to a local copy must be written back into its list slot, as
    /// Update and AddPopupText do.
    /// </summary>
    [Serializable]
    public struct TextAnimationRepeat
    {
        public string animKey;
        public string text;
        /// <summary>
        /// Running sum of merged values shown as the text; -1 when the entry was created from plain
        /// text.
        /// </summary>
        public float textFromValueSum;
        public float textFromValueLast;
        /// <summary>
        /// Time of the first hit, which the submit debounce uses; timeLast is the latest hit, which
        /// the removal threshold uses.
        /// </summary>
        public double timeStart;
        public double timeLast;
        public int repeats;
        /// <summary>
        /// False while the current text still waits to be shown; each merge resets it so Update
        /// shows the new text.
        /// </summary>
        public bool submitted;
        /// <summary>
        /// Base ID of the text process currently showing this entry, or -1 before the first submit;
        /// Update uses it to find and discard that process.
        /// </summary>
        public int spriteIDBase;
        public Vector3 position;
        public Vector2 offset;
        public Vector2 offsetOverTime;

        public override string ToString()
        {
            return $"Anim: {animKey} | Text: {text} | Repeats: {repeats} | Last: {timeLast:0.###}";
        }
    }

    /// <summary>
    /// Keyed by the caller's repeat ID; each list holds one entry per distinct animation key and
    /// text, or per value range.
    /// </summary>
    private Dictionary<int, List<TextAnimationRepeat>> textRepeats = new Dictionary<int, List<TextAnimationRepeat>>();

    /// <summary>
    /// Glyph metrics: sprite is the atlas name, center is added to the pen position, offset is the
    /// advance to the next glyph, and width is the sprite width.
    /// </summary>
    [Serializable]
    public class CharacterSprite
    {
        [SpriteName(true)]
        public string sprite;
        /// <summary>
        /// Must be exactly one character; other strings are rejected with a warning during lookup
        /// building.
        /// </summary>
        public string character;
        public int center;
        public int offset;
        public int width;
    }

    /// <summary>
    /// Guards CheckSetup so it runs once. NonSerialized keeps it out of Unity serialization, so it
    /// starts false on each load.
    /// </summary>
    [NonSerialized]
    public bool setupCompleted = false;

    /// <summary>
    /// Reports -1 if the pool is null, otherwise the number of lists waiting for reuse.
    /// </summary>
    private int segmentListsPooled
    {
        get
        {
            if (segmentListPool == null) return -1;
            return segmentListPool.Count;
        }
    }

    /// <summary>
    /// Runs setup in Awake so the lookups exist before popups are added.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        
        CheckSetup();
    }

    /// <summary>
    /// Idempotent setup. The flag is set before the work, so an exception part way through is not
    /// retried on the next call. It clears all sprites, rebuilds the lookups and caches the atlas.
    /// </summary>
    public void CheckSetup()
    {
        if (!setupCompleted)
        {
            setupCompleted = true;

            spriteCollection.Clear();
            RefreshDefinitionsLookup();
            InitializeForAutoSize();
        }
    }

    /// <summary>
    /// Creates a new list with capacity 8 when the pool is empty. A reused list may still hold old
    /// segments, so the caller must clear it, as SubmitTextAnimation does.
    /// </summary>
    private List<PopupNestedSegment> GetPooledSegmentList()
    {
        if (segmentListPool.Count == 0)
        {
            segmentListsCreated++;
            return new List<PopupNestedSegment>(8);
        }

        segmentListsReused++;
        return segmentListPool.Pop();
    }

    /// <summary>
    /// The list is pushed as it is; the caller must stop using it, because the next text submission
    /// may pop and clear it.
    /// </summary>
    private void ReleasePooledSegmentList(List<PopupNestedSegment> list)
    {
        segmentListsReturned++;
        segmentListPool.Push(list);
    }

    /// <summary>
    /// Linear search by testKey that returns the first match, the same definition the lookup would
    /// keep for a duplicated key.
    /// </summary>
    public PopupDefinition testSelection
    {
        get
        {
            if (definitions == null) return null;

            foreach (var definition in definitions)
            {
                if (definition.key == testKey)
                {
                    return definition;
                }
            }

            return null;
        }
        set { }
    }

    /// <summary>
    /// Rebuilds all three lookups from the serialized lists. Definitions and text animations keep
    /// the first entry for each key and warn about the rest. Character sprites use the indexer, so
    /// a later entry for the same character replaces an earlier one without a warning.
    /// </summary>
    protected void RefreshDefinitionsLookup()
    {
        definitionsLookup.Clear();
        for (int i = 0; i < definitions.Count; i++)
        {
            var definition = definitions[i];
            if (string.IsNullOrEmpty(definition.key))
            {
                Debug.LogWarning(string.Format("Popup definition {0} has null or empty key and can't be registered to lookup", i));
                continue;
            }

            if (definitionsLookup.ContainsKey(definition.key))
            {
                Debug.LogWarning(string.Format("Popup definition {0} has key {1} that duplicates another definition and can't be registered to lookup",
                    i, definition.key));
                continue;
            }
            definitionsLookup.Add(definition.key, definition); 
        }
        
        textAnimationsLookup.Clear();
        for (int i = 0; i < textAnimations.Count; i++)
        {
            var definition = textAnimations[i];
            if (string.IsNullOrEmpty(definition.key))
            {
                Debug.LogWarning(string.Format("Text animation {0} has null or empty key and can't be registered to lookup", i));
                continue;
            }

            if (textAnimationsLookup.ContainsKey(definition.key))
            {
                Debug.LogWarning(string.Format("Text animation {0} has key {1} that duplicates another definition and can't be registered to lookup",
                    i, definition.key));
                continue;
            }
            textAnimationsLookup.Add(definition.key, definition); 
        }

        characterSpriteLookup.Clear();
        foreach (var sprite in characterSprites)
        {
            if (string.IsNullOrEmpty(sprite.character) || sprite.character.Length != 1)
            {
                Debug.LogWarning("Failed to register character sprite using input string \"" + sprite.character + "\"");
                continue;
            }
            
            char character = sprite.character[0];                                       
            characterSpriteLookup[character] = sprite;
        }
    }
    
    /// <summary>
    /// The cameras cached here are what AnimateAll uses to project anchored positions into the UI.
    /// </summary>
    protected override void Start()
    {
        base.Start();
        
        worldCamera = GameCameraSystem.GetCamera();
        uiCamera = UILink.GetCamera();
    }

    /// <summary>
    /// Makes repeated entry requests do nothing once the view has entered.
    /// </summary>
    public override void TryEntry()
    {
        if (entered) return;

        base.TryEntry();
    }
    
    /// <summary>
    /// Animates if enabled, then runs the repeat pass: it drops stale entries and shows merged text
    /// whose debounce has passed.
    /// </summary>
    protected virtual void Update ()
    {
        if (animateOnUpdate)
        {
            AnimateAll();
        }
        
        // Delayed text repeat submission
        {
            // Real time since startup, the same clock AddPopupText uses to stamp repeats, so the
            // two compare directly.
            double timeCurrent = Time.realtimeSinceStartupAsDouble;
            double thresholdRemove = textRepeatThresholdRemove;
            double thresholdSubmit = textRepeatThresholdSubmit;
        
            foreach (KeyValuePair<int, List<TextAnimationRepeat>> kvp in textRepeats)
            {
                int textSequenceID = kvp.Key;
                List<TextAnimationRepeat> repeats = kvp.Value;

                // Runs backward so that RemoveAt does not shift entries that have not been visited
                // yet.
                for (int i = repeats.Count - 1; i >= 0; i--)
                {
                    TextAnimationRepeat repeat = repeats[i];
                
                    // Remove invalid repeats
                    {
                        double elapsed = timeCurrent - repeat.timeLast;
                        // With a threshold of 2, an entry last hit 3 s ago is removed; with the
                        // default -1 this branch never runs.
                        if (thresholdRemove >= 0d && elapsed > thresholdRemove)
                        {
                            repeats.RemoveAt(i);
                            if (textRepeatLog)
                            {
                                Debug.Log($"Text ID {textSequenceID}: removing repeat {i} | {repeat}");
                            }
                            continue;
                        }
                    }
                    
                    // Submit repeats with debounce timer setup
                    {
                        double elapsedFromStart = timeCurrent - repeat.timeStart;
                        bool delayed = elapsedFromStart > thresholdSubmit;
                        bool empty = string.IsNullOrEmpty(repeat.text);
                        // Text that is exactly "0" is never shown through this path, and neither
                        // is empty text.
                        bool zero = string.Equals(textZero, repeat.text, StringComparison.InvariantCulture);
                        if (!repeat.submitted && delayed && !empty && !zero)
                        {
                            // Only keys that were in the lookup when the repeat was recorded get
                            // here, so this indexer finds them unless the lookup was rebuilt in
                            // between.
                            var anim = textAnimationsLookup[repeat.animKey];
                            string text  = repeat.text;
                            Vector3 position = repeat.position;
                            var offset = repeat.offset;
                            var offsetOverTime = repeat.offsetOverTime;

                            // A previously shown version is torn down first, so "Hitx3" replaces
                            // "Hitx2" instead of stacking on top of it.
                            if (repeat.spriteIDBase != -1)
                            {
                                // Remove previous sprite and process if existing
                                for (int p = processesText.Count - 1; p >= 0; p--)
                                {
                                    PopupProcessText process = processesText[p];
                                    if (process.spriteIDBase == repeat.spriteIDBase)
                                    {
                                        // The list count equals the characters plus template
                                        // segments reserved at submit, so this frees the whole ID
                                        // block.
                                        int segmentCount = process.segments.Count;
                                        for (int j = 0, jc = segmentCount; j < jc; j++)
                                        {
                                            int spriteID = repeat.spriteIDBase + j;
                                            spriteCollection.RemoveSprite(spriteID);
                                        }

                                        // The process is removed before its list goes back to the
                                        // pool, so the pooled list is no longer reachable from an
                                        // active process.
                                        processesText.RemoveAt(p);
                                        ReleasePooledSegmentList(process.segments);
                                        if (textRepeatLog)
                                        {
                                            Debug.Log($"Text ID {textSequenceID}: discarding existing animation for repeat {i} | Sprite ID: {repeat.spriteIDBase} | {repeat}");
                                        }
                                    }
                                }
                            }
                            
                            repeat.submitted = true;
                            // spriteIDNext is read before SubmitTextAnimation advances it, so the
                            // stored base equals the new process's base ID.
                            repeat.spriteIDBase = spriteIDNext;
                            repeats[i] = repeat;
                            if (textRepeatLog)
                            {
                                Debug.Log($"Text ID {textSequenceID}: delayed submit of repeat {i} | Sprite ID: {spriteIDNext} | {repeat}");
                            }
                            // Repeats are always shown anchored with no entity, so the last stored
                            // world position is projected every frame and no entity is followed.
                            // No extra delay is applied.
                            SubmitTextAnimation(anim, text, IDUtility.invalidID, position, offset, offsetOverTime, 0f, true);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// A second pass after Update, picking up entity and camera movement made during Update.
    /// </summary>
    protected virtual void LateUpdate ()
    {
        if (animateOnLateUpdate)
        {
            AnimateAll();
        }
    }

    protected virtual void FixedUpdate()
    {
        if (animateOnFixedUpdate)
        {
            AnimateAll();
        }
    }

    /// <summary>
    /// Advances all running popups one step and removes the finished ones. Definition popups and
    /// text popups follow the same steps; text popups pass their own segment list.
    /// </summary>
    public void AnimateAll()
    {
        // Only runs in play mode; the edit-mode preview goes through TestStatic.
        if (!Application.isPlaying) return;

        int processCount = processes.Count;
        int processTextCount = processesText.Count;

        bool processesPresent = processCount > 0;
        bool processesTextPresent = processTextCount > 0;

        if (!processesPresent && !processesTextPresent) return;

        // Unscaled time, so popups keep playing while Time.timeScale is 0.
        float timeElapsed = Time.unscaledTime;
        var cameraTransform = worldCamera.transform;
        var cameraPosition = cameraTransform.position;
        var cameraForward = cameraTransform.forward;
        var transformSelf = transform;

        if (processesPresent)
        {
            // Runs backward because finished processes are removed inside the loop.
            for (int i = processCount - 1; i >= 0; i--)
            {
                var process = processes[i];
                // Throws if the key has left the lookup since the process was added.
                var definition = definitionsLookup[process.key];
                int segmentCount = definition.segments.Count;
                
                int spriteIDBase = process.spriteIDBase;
                float timePassed = timeElapsed - process.startTime;
                // Started at 5.0, now 5.6, speed 2: timePassed is 1.2, so a definition with
                // timeTotal 1 is finished and removed.
                timePassed *= playbackSpeed;

                // Removes IDs from base to base plus segmentCount minus 1, the block reserved by
                // AddPopupBase.
                if (timePassed >= definition.timeTotal)
                {
                    for (int j = 0, jc = segmentCount; j < jc; j++)
                    {
                        int spriteID = spriteIDBase + j;
                        spriteCollection.RemoveSprite(spriteID);
                    }
                    
                    processes.RemoveAt(i);
                    continue;
                }

                Vector3 position = process.position;

                // Follows the entity when it still has a position, trying overworld first and then
                // combat; otherwise the position stored at creation is projected.
                if (process.anchored)
                {
                    if (process.entityID != IDUtility.invalidID)
                    {
                        var overworldEntity = IDUtility.GetOverworldEntity(process.entityID);
                        if (overworldEntity != null && overworldEntity.hasPositionDetectedLast)
                        {
                            position = overworldEntity.positionDetectedLast.v;
                        }
                        else
                        {
                            var combatEntity = IDUtility.GetCombatEntity(process.entityID);
                            if (combatEntity != null && combatEntity.hasPosition)
                            {
                                position = combatEntity.GetCenterPoint();
                            }
                        }
                    }
                    
                    Vector3 cameraToPoint = (position - cameraPosition).normalized;
                    // A dot product above 0.1 means the point is within about 84 degrees of the
                    // camera's forward axis. Points outside that are hidden, not removed, and
                    // their time keeps running.
                    bool facingPoint = Vector3.Dot(cameraForward, cameraToPoint) > 0.1f;
                    if (!facingPoint)
                    {
                        for (int j = 0, jc = segmentCount; j < jc; j++)
                        {
                            int spriteID = spriteIDBase + j;
                            spriteCollection.SetActive(spriteID, false);
                        }

                        continue;
                    }
                    
                    // World to viewport through the world camera, viewport to world through the UI
                    // camera, then into this view's local space; depth is dropped.
                    Vector3 worldToViewport = worldCamera.WorldToViewportPoint(position);
                    Vector3 viewportToWorld = uiCamera.ViewportToWorldPoint(worldToViewport);
                    Vector3 localPoint = transformSelf.InverseTransformPoint(viewportToWorld);
                    position = new Vector2(localPoint.x, localPoint.y);
                }
                else if (process.positionAnimated && process.positionAnimationTime > 0f)
                {
                    // Moves from the stored position to the target over positionAnimationTime
                    // seconds, then holds at the target for the rest of the popup.
                    float positionInterpolant = Mathf.Clamp01(timePassed / process.positionAnimationTime);
                    position = Vector3.Lerp(process.position, process.positionTarget, positionInterpolant);
                }

               
                // The offset is applied after projection, so it is in UI units and does not change
                // with camera distance.
                Vector2 positionBase = new Vector2(position.x + process.offset.x, position.y + process.offset.y);
                // The clamp maps the negative times caused by a delay to 0 and keeps the value at
                // most 1.
                float interpolantShared = Mathf.Clamp01(timePassed / definition.timeTotal);
                // Passing null makes AnimatePopup drive the definition's own segments.
                AnimatePopup(definition, spriteIDBase, interpolantShared, positionBase, null, process.offsetOverTime);
            }
        }
        
        if (processesTextPresent)
        {
            for (int i = processTextCount - 1; i >= 0; i--)
            {
                var process = processesText[i];
                // Text processes are looked up in the text animation dictionary, not the popup
                // dictionary.
                var definition = textAnimationsLookup[process.animationKey];
                int segmentCount = process.segments.Count;
                
                int spriteIDBase = process.spriteIDBase;
                float timePassed = timeElapsed - process.startTime;
                timePassed *= playbackSpeed;

                if (timePassed >= definition.timeTotal)
                {
                    for (int j = 0, jc = segmentCount; j < jc; j++)
                    {
                        int spriteID = spriteIDBase + j;
                        spriteCollection.RemoveSprite(spriteID);
                    }
                    
                    processesText.RemoveAt(i);
                    ReleasePooledSegmentList(process.segments);
                    continue;
                }

                Vector3 position = process.position;

                // Text anchoring re-reads only overworld entities; a combat entity's center,
                // captured at submit, stays fixed.
                if (process.anchored)
                {
                    if (process.entityID != IDUtility.invalidID)
                    {
                        var overworldEntity = IDUtility.GetOverworldEntity(process.entityID);
                        if (overworldEntity != null && overworldEntity.hasPositionDetectedLast)
                        {
                            position = overworldEntity.positionDetectedLast.v;
                        }
                    }
                    
                    Vector3 cameraToPoint = (position - cameraPosition).normalized;
                    bool facingPoint = Vector3.Dot(cameraForward, cameraToPoint) > 0.1f;
                    if (!facingPoint)
                    {
                        for (int j = 0, jc = segmentCount; j < jc; j++)
                        {
                            int spriteID = spriteIDBase + j;
                            spriteCollection.SetActive(spriteID, false);
                        }

                        continue;
                    }
                    
                    Vector3 worldToViewport = worldCamera.WorldToViewportPoint(position);
                    Vector3 viewportToWorld = uiCamera.ViewportToWorldPoint(worldToViewport);
                    Vector3 localPoint = transformSelf.InverseTransformPoint(viewportToWorld);
                    position = new Vector2(localPoint.x, localPoint.y);
                }
                else if (process.positionAnimated && process.positionAnimationTime > 0f)
                {
                    float positionInterpolant = Mathf.Clamp01(timePassed / process.positionAnimationTime);
                    position = Vector3.Lerp(process.position, process.positionTarget, positionInterpolant);
                }
               
                Vector2 positionBase = new Vector2(position.x + process.offset.x, position.y + process.offset.y);
                float interpolantShared = Mathf.Clamp01(timePassed / definition.timeTotal);
                // The process's own list covers the template segments and the glyphs, so the
                // glyphs move with the popup's top-level animation.
                AnimatePopup(definition, spriteIDBase, interpolantShared, positionBase, process.segments, process.offsetOverTime);
            }
        }
    }
    
    /// <summary>
    /// Computes the popup's top-level pose once and applies it to every segment. Example: base
    /// (100,50), position (0,0) to (0,40) at progress 0.5 adds (0,20), and offsetOverTime (10,0)
    /// adds (5,0), giving (105,70).
    /// </summary>
    private void AnimatePopup(PopupDefinition definition, int spriteIDBase, float interpolantShared, Vector2 positionBase, List<PopupNestedSegment> segmentsOverride = null, Vector2  offsetOverTime = default(Vector2))
    {
        if (definition.timeCurveUsed)
        {
            interpolantShared = definition.timeCurve.Evaluate(interpolantShared);
        }

        if (definition.positionAnimation)
        {
            float positionInterpolant = definition.positionCurveUsed ? definition.positionCurve.Evaluate(interpolantShared) : interpolantShared;
            // The lerped offset is added to the base, not assigned, so the process position is
            // always kept.
            positionBase += Vector2.Lerp(definition.position, definition.positionTo, positionInterpolant);
        }
        else
        {
            positionBase += definition.position;
        }

        // Uses the progress after the time curve, so the drift follows that curve too.
        positionBase += offsetOverTime * interpolantShared;

        // Post-process pixel perfection
        if (definition.positionRounded)
        {
            // Mathf.RoundToInt rounds exact halves to the even integer, so 2.5 becomes 2 and 3.5
            // becomes 4.
            positionBase = new Vector2(Mathf.RoundToInt(positionBase.x), Mathf.RoundToInt(positionBase.y));
        }

        float rotationBase = definition.rotation;
        if (definition.rotationAnimation)
        {
            float rotationInterpolant = definition.rotationCurveUsed ? definition.rotationCurve.Evaluate(interpolantShared) : interpolantShared;
            rotationBase = Mathf.Lerp(definition.rotation, definition.rotationTo, rotationInterpolant);
        }

        var sizeBase = definition.size;
        if (definition.sizeAnimation)
        {
            float sizeInterpolant = definition.sizeCurveUsed ? definition.sizeCurve.Evaluate(interpolantShared) : interpolantShared;
            sizeBase = Vector2.Lerp(definition.size, definition.sizeTo, sizeInterpolant);
        }

        var colorBase = definition.color;
        if (definition.colorAnimation)
        {
            if (definition.colorGradientUsed)
            {
                 // colorTo is ignored on this branch.
                 colorBase = definition.colorGradient.Evaluate(interpolantShared);
            }
            else
            { 
                colorBase = Color.Lerp(definition.color, definition.colorTo, interpolantShared);
            }
        }
        
        // Segment i always drives sprite ID base plus i, so the segment order must match the order
        // in which sprite IDs were reserved.
        if (segmentsOverride == null)
        {
            int segmentCount = definition.segments.Count;
            for (int i = 0, ic = segmentCount; i < ic; i++)
            {
                var segment = definition.segments[i];
                int spriteIDLocal = spriteIDBase + i;
                AnimateSegment(segment, spriteIDLocal, interpolantShared, positionBase, rotationBase, sizeBase, colorBase);
            }
        }
        else
        {
            int segmentCount = segmentsOverride.Count;
            for (int i = 0, ic = segmentCount; i < ic; i++)
            {
                var segment = segmentsOverride[i];
                int spriteIDLocal = spriteIDBase + i;
                AnimateSegment(segment, spriteIDLocal, interpolantShared, positionBase, rotationBase, sizeBase, colorBase);
            }
        }
    }
    
    /// <summary>
    /// Combines one segment with the popup pose: position and rotation add, size and color multiply
    /// componentwise, and fill stands alone. Example: top-level size (2,2) with segment size
    /// (24,24) gives (48,48), and white with segment alpha 0.5 gives alpha 0.5.
    /// </summary>
    private void AnimateSegment(PopupNestedSegment segment, int spriteIDLocal, float interpolantShared, Vector2 positionBase, float rotationBase, Vector2 sizeBase, Color colorBase)
    {
        // The segment's progress comes from the already curved shared progress, remapped into this
        // segment's window and then through its own curve.
        float segmentTimeInterpoloant = UtilityMath.RemapTo01(interpolantShared, segment.timeRemap.x, segment.timeRemap.y);

        if (segment.timeCurveUsed)
        {
            segmentTimeInterpoloant = segment.timeCurve.Evaluate(segmentTimeInterpoloant);
        }

        // Animate position
        Vector2 positionFinal = positionBase; 
        if (segment.positionAnimation)
        {
            float positionInterpolant = segment.positionCurveUsed ? segment.positionCurve.Evaluate(segmentTimeInterpoloant) : segmentTimeInterpoloant;
            positionFinal += Vector2.Lerp(segment.position, segment.positionTo, positionInterpolant);
        }
        else
        {
            positionFinal += segment.position;
        }

        // Animate rotation
        float rotationFinal = rotationBase;
        if (segment.rotationAnimation)
        {
            float rotationInterpolant = segment.rotationCurveUsed ? segment.rotationCurve.Evaluate(segmentTimeInterpoloant) : segmentTimeInterpoloant;
            // The segment's lerped rotation is added to the top-level rotation, not substituted
            // for it.
            rotationFinal += Mathf.Lerp(segment.rotation, segment.rotationTo, rotationInterpolant);
        }
        else
        {
            rotationFinal += segment.rotation;
        }

        // Animate size
        var sizeFinal = sizeBase;
        if (segment.sizeAnimation)
        {
            float sizeInterpolant = segment.sizeCurveUsed ? segment.sizeCurve.Evaluate(segmentTimeInterpoloant) : segmentTimeInterpoloant;
            sizeFinal *= Vector2.Lerp(segment.size, segment.sizeTo, sizeInterpolant);
        }
        else
        {
            sizeFinal *= segment.size;
        }

        // Animate color
        var colorFinal = colorBase;
        if (segment.colorAnimation)
        {
            if (segment.colorGradientUsed)
            {
                // The gradient sample multiplies the top-level color rather than replacing it.
                colorFinal *= segment.colorGradient.Evaluate(segmentTimeInterpoloant);
            }
            else
            { 
                colorFinal *= Color.Lerp(segment.color, segment.colorTo, segmentTimeInterpoloant);
            }
        }
        else
        {
            colorFinal *= segment.color;
        }

        // Animate fill
        float fillFinal = segment.fill;
        if (segment.fillAnimation)
        {
            float fillInterpolant = segment.fillCurveUsed ? segment.fillCurve.Evaluate(segmentTimeInterpoloant) : segmentTimeInterpoloant;
            fillFinal = Mathf.Lerp(segment.fill, segment.fillTo, fillInterpolant);
        }

        // Called for every segment index, including ones whose sprite was skipped at creation
        // because the atlas lacked it.
        spriteCollection.SetProperties(spriteIDLocal, positionFinal, rotationFinal, sizeFinal, colorFinal, fillFinal, true);
    }

    /// <summary>
    /// Queues one definition popup. It returns silently while loading, while the overworld
    /// visibility cheat is on, for an unknown key, a zero duration, an empty segment list or a
    /// missing atlas.
    /// </summary>
    public void AddPopupBase(string key, bool anchored, Vector3 position = default(Vector3), OverworldEntity entityOverworld = null, CombatEntity entityCombat = null, float delay = 0f, Vector2 offset = default(Vector2), Vector2 offsetOverTime = default(Vector2))
    {
        var gameModel = Contexts.sharedInstance.game;
        bool blockPopups = gameModel.isLoadingInProgress;
        if (!blockPopups)
        {
            blockPopups = OverworldRangeSystem.cheatVisibilityOn;
        }

        if (blockPopups)
        {
            return;
        }

        if (string.IsNullOrEmpty(key)) return;
        if (!definitionsLookup.ContainsKey(key)) return;

        bool entityOverworld_valid = entityOverworld != null && entityOverworld.hasPositionDetectedLast;
        bool entityCombat_valid = entityCombat != null && entityCombat.hasPosition;
        // A zero vector counts as no position, so a popup placed exactly at the world origin with
        // no entity cannot stay anchored.
        bool position_valid = position != default(Vector3);

        // Without any usable target, anchoring is turned off and the position is used as local UI
        // coordinates.
        if (anchored && !entityOverworld_valid && !entityCombat_valid && !position_valid)
        {
            anchored = false;
            Debug.LogWarning($"Disabling anchoring for popup {spriteIDNext} due to null overworld entity, null combat entity and invalid position");
        }

        var definition = definitionsLookup[key];
        if (definition.timeTotal <= 0f) return;
        if (definition.segments == null) return;
        if (definition.segments.Count == 0) return;

        var typedAtlas = spriteCollection.atlas;
        if (typedAtlas == null) return;

        #region Debug Log
        if (log)
        {
            // Debug output: simulation time, position and the distance from the previous logged
            // popup's point, plus whether the key repeats the last one.
            float timeSimulation = Contexts.sharedInstance.overworld.hasSimulationTime ? Contexts.sharedInstance.overworld.simulationTime.f : 0f;
            var pointForLog = entityOverworld_valid ? entityOverworld.positionDetectedLast.v : position;
            var distSqrPoints = Vector3.Distance(pointForLog, originLast);
            var isRepeat = keyLast == key;
            var posText = entityOverworld_valid ? string.Format("At {0} / {1}", entityOverworld.ToLog(), entityOverworld.positionDetectedLast.v) : string.Format("At {0}", position);
            Debug.Log(string.Format("Popup | T: {0:F3} | {1} | {2} | Dist. to last: {3} | {4}", timeSimulation, key, posText, distSqrPoints, isRepeat ? "Repeat" : "New"));
            keyLast = key;
            originLast = pointForLog;
        }
        #endregion

        int entityID = IDUtility.invalidID;
        // The whole block is reserved up front, even if some sprites are missing from the atlas,
        // so base plus i keeps matching segment i.
        int spriteIDBase = spriteIDNext;
        int segmentCount = definition.segments.Count;
        spriteIDNext += segmentCount;

        for (int i = 0, ic = definition.segments.Count; i < ic; i++)
        {
            var segment = definition.segments[i];
            int spriteIDLocal = spriteIDBase + i;
            var spriteData = typedAtlas.GetSprite(segment.sprite);
            // Segments whose sprite is not in the atlas get no sprite, but their ID stays
            // reserved.
            if (spriteData == null) continue;
            spriteCollection.AddSprite(spriteIDLocal, segment.sprite, Vector3.zero, segment.size.x, segment.size.y, segment.color, segment.pivot, 0f, segment.type, segment.flip, 1f, segment.fillDirection, segment.fillInvert);
        }
        
        // An entity's position overrides the passed position, and an overworld entity wins over a
        // combat one.
        if (entityOverworld_valid)
        {
            entityID = entityOverworld.id.id;
            position = entityOverworld.positionDetectedLast.v;
        }
        else if (entityCombat_valid)
        {
            entityID = entityCombat.id.id;
            position = entityCombat.GetCenterPoint();
        }

        float timeElapsed = Time.unscaledTime;
        // The delay is clamped to 0..1 s: 2.5 becomes 1 and a negative value becomes 0.
        timeElapsed += Mathf.Clamp01(delay);

        var process = new PopupProcess
        {
            position = position,
            entityID = entityID,
            spriteIDBase = spriteIDBase,
            key = key,
            startTime = timeElapsed,
            anchored = anchored,
            offset = offset,
            offsetOverTime = offsetOverTime
        };
        
        processes.Add(process);
    }

    /// <summary>
    /// Queues a text popup, either immediately or through the repeat merge. A positive
    /// textFromValue replaces the text with the formatted number, and a repeat ID other than -1
    /// defers display to Update.
    /// </summary>
    public void AddPopupText(string text, string animationKey, bool anchored, Vector3 position = default(Vector3), OverworldEntity entityOverworld = null, CombatEntity entityCombat = null, float delay = 0f, Vector2 offset = default(Vector2), Vector2 offsetOverTime = default(Vector2), int textRepeatID = -1, float textFromValue = -1f, string textFromValueFormat = null)
    {
        // Returns when there is neither a positive value nor text. A value of 0 with text "5"
        // still goes on and shows "5".
        if (textFromValue <= 0f && string.IsNullOrEmpty(text))
        {
            if (textRepeatLog)
            {
                Debug.Log($"Skipping text animation {animationKey} due to text from value being too low: {textFromValue}");
            }
            
            return;
        }
        
        var gameModel = Contexts.sharedInstance.game;
        bool blockPopups = gameModel.isLoadingInProgress;
        if (!blockPopups)
        {
            blockPopups = OverworldRangeSystem.cheatVisibilityOn;
        }

        if (blockPopups)
        {
            return;
        }

        if (string.IsNullOrEmpty(animationKey)) return;
        if (!textAnimationsLookup.ContainsKey(animationKey)) return;

        bool entityOverworld_valid = entityOverworld != null && entityOverworld.hasPositionDetectedLast;
        bool entityCombat_valid = entityCombat != null && entityCombat.hasPosition;
        // The same zero-vector rule as AddPopupBase: a zero vector counts as no position.
        bool position_valid = position != default;

        if (anchored && !entityOverworld_valid && !entityCombat_valid && !position_valid)
        {
            anchored = false;
            Debug.LogWarning($"Disabling anchoring for popup {spriteIDNext} due to null overworld entity, null combat entity and invalid position");
        }

        var definition = textAnimationsLookup[animationKey];
        if (definition.timeTotal <= 0f) return;

        int entityID = IDUtility.invalidID;
        if (entityOverworld_valid)
        {
            entityID = entityOverworld.id.id;
            position = entityOverworld.positionDetectedLast.v;
        }
        else if (entityCombat_valid)
        {
            entityID = entityCombat.id.id;
            position = entityCombat.GetCenterPoint();
        }
        
        bool textUpdated = textFromValue > 0f;
        if (textUpdated)
        {
            // Formatting uses the current culture; a null format gives the default float text, and
            // "F1" turns 12 into "12.0".
            text = textFromValue.ToString(textFromValueFormat);
        }
        
        bool delayedSubmit = false;

        // Handle repeats
        if (textRepeatID != -1)
        {
            delayedSubmit = true;

            double timestamp = Time.realtimeSinceStartupAsDouble;
            if (textRepeatLog)
            {
                Debug.Log($"Text animation: {animationKey} | ID: {textRepeatID} | Value: {(textUpdated ? textFromValue.ToString() : text)} | Time: {timestamp:0.##}");
            }
            
            List<TextAnimationRepeat> repeats;
            if (textRepeats.TryGetValue(textRepeatID, out repeats))
            {
                int repeatIndex = -1;

                // Only the first matching entry is updated. It matches on the same animation key
                // plus either a value within the threshold or text equal to the raw text or its
                // "xN" form. Example: "Hit" is stored; the next "Hit" matches and becomes "Hitx2";
                // the next "Hit" builds "Hitx2" from the count 2, matches, and becomes "Hitx3".
                for (int i = 0, ic = repeats.Count; i < ic; i++)
                {
                    TextAnimationRepeat repeat = repeats[i];
                    if (!string.Equals(animationKey, repeat.animKey)) continue;

                    if (textUpdated)
                    {
                        // Example: last value 10, new value 12, threshold 5, so they merge; the
                        // sum becomes 22 and the text "22".
                        if (Mathf.Abs(repeat.textFromValueLast - textFromValue) > textRepeatValueThreshold) continue;
                    }
                    else
                    {
                        if (!string.Equals(text, repeat.text) && !string.Equals($"{text}x{repeat.repeats}", repeat.text)) continue;
                    }
                    
                    repeatIndex = i;
                    // Used only in the log output.
                    double timeDelta = timestamp - repeat.timeLast;
                    repeat.repeats += 1;
                    repeat.timeLast = timestamp;
                    // The entry takes the latest hit's position, while the offsets keep the first
                    // hit's values.
                    repeat.position = position;
                    
                    if (textUpdated)
                    {
                        repeat.textFromValueLast = textFromValue;
                        repeat.textFromValueSum += textFromValue;
                    }

                    if (textUpdated)
                    {
                        text = repeat.textFromValueSum.ToString(textFromValueFormat);
                        repeat.text = text;

                        if (textRepeatLog)
                        {
                            Debug.Log(
                                $"Text ID {textRepeatID}: repeat after {timeDelta:0.###} | {repeat} | Output: {text} | Value (last): {repeat.textFromValueLast} | Value (new): {textFromValue} | Value (sum): {repeat.textFromValueSum}");
                        }
                    }
                    else
                    {
                        text = $"{text}x{repeat.repeats}";
                        repeat.text = text;

                        if (textRepeatLog)
                        {
                            Debug.Log($"Text ID {textRepeatID}: repeat after {timeDelta:0.###} | {repeat} | Output: {text}");
                        }
                    }

                    // Marks the entry for Update to show again. timeStart is not moved, so once
                    // the first debounce has passed, the next Update shows the merged text and
                    // discards the older display.
                    repeat.submitted = false;
                    repeats[i] = repeat;
                    break;
                }

                // No entry matched, so a new one is added. Its base of -1 tells Update there is no
                // earlier display to remove.
                if (repeatIndex < 0)
                {
                    repeats.Add(new TextAnimationRepeat
                    {
                        animKey = animationKey, 
                        text = text,
                        textFromValueSum = textUpdated ? textFromValue : -1,
                        textFromValueLast = textUpdated ? textFromValue : -1,
                        repeats = 1,
                        timeLast = timestamp,
                        timeStart = timestamp,
                        spriteIDBase = -1,
                        offset = offset,
                        offsetOverTime = offsetOverTime,
                        submitted = false,
                        position = position
                    });
                }
            }
            else
            {
                // First hit for this repeat ID: the list is created with this single entry.
                repeats = new List<TextAnimationRepeat>(4);
                textRepeats.Add(textRepeatID, repeats);
                repeats.Add(new TextAnimationRepeat
                {
                    animKey = animationKey, 
                    text = text,
                    textFromValueSum = textUpdated ? textFromValue : -1,
                    textFromValueLast = textUpdated ? textFromValue : -1,
                    repeats = 1,
                    timeLast = timestamp,
                    timeStart = timestamp,
                    spriteIDBase = -1,
                    offset = offset,
                    offsetOverTime = offsetOverTime,
                    submitted = false,
                    position = position
                });
            }
        }
        
        if (!delayedSubmit)
        {
            // Without a repeat ID the popup is shown immediately, keeping the entity link, delay
            // and anchoring passed by the caller.
            SubmitTextAnimation(definition, text, entityID, position, offset, offsetOverTime, delay, anchored);
        }
    }

    /// <summary>
    /// Builds one text process. Template segments take the first IDs and glyphs follow, one per
    /// character. Example: "25" with one template segment at base B: B is the template sprite, B+1
    /// is "2" and B+2 is "5", and spriteIDNext advances by 3.
    /// </summary>
    private void SubmitTextAnimation(PopupDefinition anim, string text, int entityID, Vector3 position, Vector2 offset, Vector2 offsetOverTime, float delay, bool anchored)
    {
        var typedAtlas = spriteCollection.atlas;
        if (typedAtlas == null) return;

        // Encapsulate text drawing into its own balloon animation with its own context via entity ID and process
        int spriteIDBase = spriteIDNext; 
        int characterCount = text.Length;
        int segmentCount = anim.segments.Count;
        spriteIDNext += characterCount;
        spriteIDNext += segmentCount;

        // Every glyph uses a centered pivot, a height of 24 and white; the popup's colors tint
        // them later.
        var pivot = new Vector2(0.5f, 0.5f);
        var size = new Vector2(24, 24);
        Color color = new Color(1f, 1f, 1f, 1f);
        
        var segments = GetPooledSegmentList();
        // The list may come from the pool holding segments of an older process.
        segments.Clear();
        
        for (int i = 0, ic = anim.segments.Count; i < ic; i++)
        {
            var segment = anim.segments[i];
            int spriteIDLocal = spriteIDBase + i;
            var spriteData = typedAtlas.GetSprite(segment.sprite);
            // Added before the atlas check, so the list index stays equal to the ID offset even
            // when the sprite is missing.
            segments.Add(segment);
            if (spriteData == null) continue;
            spriteCollection.AddSprite(spriteIDLocal, segment.sprite, Vector3.zero, segment.size.x, segment.size.y, segment.color, segment.pivot, 0f, segment.type, segment.flip, 1f, segment.fillDirection, segment.fillInvert);

        }

        int index = -1;
        // Pen position in local units. With the fallback metrics (center 6, step 12) and the
        // default start of -12, glyphs land at -6, 6, 18 and so on.
        int offsetCurrent = textStartOffset;
        foreach (char character in text)
        {
            index++;

            string spriteName = null;
            int offsetCenter = 6;
            int offsetStep = 12;
            int width = 24;

            // Characters listed in characterSprites use their own sprite and metrics; any other
            // character falls back to the name pattern with a fixed step of 12 and width of 24.
            if (characterSpriteLookup.ContainsKey(character))
            {
                var data = characterSpriteLookup[character];
                spriteName = data.sprite;
                offsetCenter = data.center;
                offsetStep = data.offset;
                width = data.width;

            }
            else
            {
                spriteName = $"s_text_24_{character}";
            }

            var spriteData = typedAtlas.GetSprite(spriteName);
            // A missing glyph still adds a placeholder segment so later indices keep their IDs.
            // The pen does not advance, so the next glyph takes its slot.
            if (spriteData == null)
            {
                Debug.LogWarning($"Failed to create sprite for character: \"{character}\"");
                segments.Add(new PopupNestedSegment { sprite = spriteName, pivot = pivot });
                continue;
            }

            // Glyph IDs come after the template segments, matching their place in the segment
            // list.
            int spriteIDLocal = spriteIDBase + index + segmentCount;
            Vector2 localPosition = new Vector2(offsetCurrent + offsetCenter, 0f);
            offsetCurrent += offsetStep;

            spriteCollection.AddSprite(spriteIDLocal, spriteName, localPosition, width, size.y, color, pivot, 0f, UIBasicSprite.Type.Simple, UIBasicSprite.Flip.Nothing, 1f, UIBasicSprite.FillDirection.Horizontal, false);
            // The glyph's layout offset is stored as the segment position, which AnimateSegment
            // adds to the popup base each frame.
            segments.Add(new PopupNestedSegment
            {
                sprite = spriteName,
                pivot = pivot,
                position = localPosition,
                size = new Vector2(width, size.y)
            });
        }

        float timeElapsed = Time.unscaledTime;
        // The same 0..1 s delay clamp as AddPopupBase.
        timeElapsed += Mathf.Clamp01(delay);
        
        var process = new PopupProcessText
        {
            position = position,
            entityID = entityID,
            spriteIDBase = spriteIDBase,
            animationKey = anim.key,
            segments = segments,
            startTime = timeElapsed,
            anchored = anchored,
            offset = offset,
            offsetOverTime = offsetOverTime
        };

        processesText.Add(process);
    }

    /// <summary>
    /// Copies the collection's atlas into the static field that TryGetSizeAuto reads.
    /// </summary>
    private void InitializeForAutoSize()
    {
        if (spriteCollection == null) return;
        atlas = spriteCollection.atlas;
    }

    /// <summary>
    /// Static, so it is shared by every instance; the last instance to run setup sets it.
    /// </summary>
    protected static INGUIAtlas atlas;

    private Camera worldCamera;
    private Camera uiCamera;

    /// <summary>
    /// Next free sprite ID. It only increases, so each submission gets IDs that no earlier one
    /// used.
    /// </summary>
    private int spriteIDNext = 0;
    /// <summary>
    /// Text equal to this is never shown through the repeat path.
    /// </summary>
    private const string textZero = "0";
    private string keyLast;
    private Vector3 originLast;

    /// <summary>
    /// Exposes the registered keys; the dictionaries start empty, so this lists nothing before
    /// setup runs.
    /// </summary>
    public IEnumerable<string> GetDefinitionKeys => definitionsLookup == null ? null : definitionsLookup.Keys;
    
    public IEnumerable<string> GetTextDefinitionKeys => textAnimationsLookup == null ? null : textAnimationsLookup.Keys;

    /// <summary>
    /// In play mode it adds an unanchored popup at local origin; in edit mode it draws a static
    /// pose instead.
    /// </summary>
    void Test()
    {
        if (Application.isPlaying)
        {
            AddPopupBase(testKey, false);
        }
        else
        {
            TestStatic();
        }
    }

    void TestText()
    {
        if (Application.isPlaying)
        {
            // Random.Range with integer arguments excludes the maximum, so the text runs from 10
            // to 199.
            AddPopupText(UnityEngine.Random.Range(10, 200).ToString(), testTextKey, false);
        }
    }
    
    /// <summary>
    /// Edit-mode preview. It clears the whole sprite collection, creates the definition's sprites
    /// from ID 0 and poses them at testPreviewProgress at local origin, without touching processes
    /// or spriteIDNext.
    /// </summary>
    void TestStatic()
    {
        if (Application.isPlaying) return;

        PopupDefinition definition = null;
        // Searches the list directly, returning the first definition whose key equals testKey.
        foreach (var def in definitions)
        {
            if (def.key == testKey)
            {
                definition = def;
                break;
            }
        }

        if (definition == null) return;
        if (definition.segments == null) return;
        if (definition.segments.Count == 0) return;

        var typedAtlas = spriteCollection.atlas;
        if (typedAtlas == null) return;
        
        #region Reset
        spriteCollection.Clear();
        #endregion
        
        #region References
        int spriteIDBase = 0;
        int segmentCount = definition.segments.Count;
        #endregion
        
        #region Creation
        for (int i = 0, ic = definition.segments.Count; i < ic; i++)
        {
            var segment = definition.segments[i];
            int spriteIDLocal = spriteIDBase + i;
            var spriteData = typedAtlas.GetSprite(segment.sprite);
            if (spriteData == null) continue;
            spriteCollection.AddSprite(spriteIDLocal, segment.sprite, Vector3.zero, segment.size.x, segment.size.y, segment.color, segment.pivot, 0f, segment.type, segment.flip, 1f, segment.fillDirection, segment.fillInvert);
        }
        #endregion

        #region Animation
        Vector2 positionBase = Vector2.zero;
        AnimatePopup(definition, spriteIDBase, testPreviewProgress, positionBase);
        #endregion
    }
    
    
     /// <summary>
     /// Anchors to the given entity; if it has no detected position, AddPopupBase turns anchoring
     /// off and the popup appears at local origin.
     /// </summary>
     public void TestWithOverworldEntity(OverworldEntity entityOverworld)
    {
        if (!Application.isPlaying) return;
        AddPopupBase(testKey, true, default(Vector3), entityOverworld, null);
    }
    
    public void TestWithCombatEntity(CombatEntity entityCombat)
    {
        if (!Application.isPlaying) return;
        AddPopupBase(testKey, true, default(Vector3), null, entityCombat);
    }

    /// <summary>
    /// Clears only the repeat bookkeeping. Running popups and their sprites continue, and later
    /// hits with the same repeat IDs start new entries.
    /// </summary>
    public void ClearEverything()
    {
        textRepeats?.Clear();
    }
}
