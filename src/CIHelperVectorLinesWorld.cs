/*
 * Draws world-space polylines with the Vectrosity library for province borders and unit movement
 * paths, through one singleton instance reached by static entry points. OnProvinceChanged and
 * OnPathChanged look up existing lines by key or id through FilterLines, and call CreateLine only
 * when nothing matches. CreateLine offsets the points with GetOffsetPoints, optionally turns them
 * into a spline, and then hands shader values to RepaintLine. RepaintLine writes tint, brightness,
 * fill and texture through one shared MaterialPropertyBlock and caches them on each
 * VectorLineInfo, so a later repaint can fall back to the last color. Awake must run first,
 * because it sets the instance, the property block and the holder that every line object is
 * parented under.
 */
using PhantomBrigade;
using PhantomBrigade.Data.UI;
using System;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class CIHelperVectorLinesWorld : MonoBehaviour
{
    [Serializable]
    public class VectorLineInfo
    {
        /// <summary>
        /// Province borders store their key here and path lines leave it null, so lookups by key
        /// only ever find border lines.
        /// </summary>
        public string key;
        public bool selected;
        public VectorLine line;
        /// <summary>
        /// Copy of line.points3 taken at build time; it is refilled element by element when the
        /// count is unchanged, and rebuilt otherwise.
        /// </summary>
        public List<Vector3> localPoints;
        /// <summary>
        /// The caller's points before any offset, kept by reference so ReapplySettings can
        /// recompute offsets from them.
        /// </summary>
        public List<Vector3> sourcePoints;

        /// <summary>
        /// Lines created without an id keep invalidID, so a query with a real id never matches them
        /// and they are found by key instead.
        /// </summary>
        public int id = IDUtility.invalidID;

        /// <summary>
        /// ReapplySettings updates a line only when this is the very same settings object, compared
        /// by reference.
        /// </summary>
        public VectorLineSettings settingsLast;
        public MeshRenderer renderer;

        /// <summary>
        /// Cached fill window that mirrors the _FillExtents vector; the 0 and 1 defaults match
        /// RepaintLine's default arguments.
        /// </summary>
        public float fillXFromLast;
        public float fillXToLast = 1;
        public float fillYFromLast;
        public float fillYToLast = 1;

        public float timeFromLast;
        public float timeToLast;

        public float transitionXFromLast = 0.1f;
        public float transitionXToLast = 0.1f;

        public float transitionYFromLast = 0.1f;
        public float transitionYToLast = 0.1f;

        /// <summary>
        /// Tint reused by RepaintLine whenever it is called without a color.
        /// </summary>
        public Color colorLast = Color.white;
        public Texture textureLast;
    }

    /// <summary>
    /// Set in Awake; every static entry point returns early while it is null.
    /// </summary>
    public static CIHelperVectorLinesWorld ins;

    public bool log;

    [Header("Core")]
    public float widthMultiplier = 1f;
    public float lineSmoothing = 0.5f;
    public int pathSubdivision = 4;
    public float pathHighlightTimeSlice = 0.5f;

    [Header("Painted action visualizations")]
    public VectorLineSettings settingsBorders;
    public VectorLineSettings settingsBorderContour1;
    public VectorLineSettings settingsBorderContour2;
    /// <summary>
    /// Holds both contour lines of every province, so each province key has two entries here.
    /// </summary>
    List<VectorLineInfo> linesBorders;

    public VectorLineSettings settingsPath;
    List<VectorLineInfo> linesPathBefore;
    /// <summary>
    /// One line per path id, kept up to date by OnPathChanged and removed by OnPathRemoved.
    /// </summary>
    List<VectorLineInfo> linesPathAfter;

    /// <summary>
    /// Shared by all lines; RepaintLine clears it before each use, so no property leaks from one
    /// line to the next.
    /// </summary>
    MaterialPropertyBlock mpb;
    Material defaultMaterial;

    /// <summary>
    /// Reusable result buffers: each call that fills one clears it first, so a list handed out
    /// earlier is overwritten by the next call.
    /// </summary>
    List<VectorLineInfo> linesFromLastRemoval;
    List<VectorLineInfo> linesFromLastSelection;
    List<VectorLineInfo> linesFromLastSearch;

    /// <summary>
    /// Parent of every line object, so SetVisible can show or hide all lines by toggling this one
    /// object.
    /// </summary>
    Transform holder;

    /// <summary>
    /// Shader property ids resolved once per instance, so RepaintLine avoids string lookups.
    /// </summary>
    int shaderID_TintColor = Shader.PropertyToID("_TintColor");
    int shaderID_Brightness = Shader.PropertyToID("_Brightness");
    int shaderID_FillExtents = Shader.PropertyToID("_FillExtents");
    int shaderID_FillTransitions = Shader.PropertyToID("_FillTransitions");
    int shaderID_InvFade = Shader.PropertyToID("_InvFade");
    int shaderID_Texture = Shader.PropertyToID("_MainTex");

    #region Init
    void Awake()
    {
        ins = this;
        mpb = new MaterialPropertyBlock();

        if (defaultMaterial == null)
        {
            defaultMaterial = Resources.Load<Material>("Content/Materials/LineMaterialDefault");
        }

        if(holder == null)
        {
            // Created as a separate root object rather than as a child of this component.
            holder = new GameObject("Holder_VectorLinesWorld").transform;
        }
    }

    /// <summary>
    /// Builds or updates a line from points and adds its info to lines, creating the list if it is
    /// null. With reuseOneLine the first entry is kept and only its points change; otherwise each
    /// call appends a new line. A smooth line gets five spline segments per offset point: for
    /// example, 4 offset points give newLineDivision 20 and 21 spline vertices. The method does
    /// nothing outside play mode or with fewer than two points.
    /// </summary>
    void CreateLine(ref List<VectorLineInfo> lines, VectorLineSettings settings, List<Vector3> points, bool selected, int id = IDUtility.invalidID, string key = null, float fillXFrom = 0f, float fillXTo = 1f, float fillYFrom = 0f, float fillYTo = 1f, float transitionXFrom = 0.1f, float transitionXTo = 0.1f, float transitionYFrom = 0.1f, float transitionYTo = 0.1f, bool reuseOneLine = false)
    {
        if (points == null || settings == null) return;
        if (!Application.isPlaying) return;
        if (points.Count < 2) return;

        int newLineDivision = 10;
        bool smooth = settings.smooth;
        // Two points are always drawn straight; GetOffsetPoints applies the same rule, so both
        // agree on whether the list is later splined.
        if (points.Count == 2 && smooth) smooth = false;
        List<Vector3> pointsOffset = GetOffsetPoints(settings, points);

        if (lines == null) lines = new List<VectorLineInfo>();
        VectorLineInfo li = null;

        // Replaces the initial 10 in every case, so the spline density follows the point count.
        newLineDivision = pointsOffset.Count * 5;

        if (reuseOneLine)
        {
            if (lines.Count == 0)
            {
                li = new VectorLineInfo();

                if (smooth)
                {
                    li.line = new VectorLine(settings.name, new List<Vector3>(newLineDivision + 1), settings.width * widthMultiplier, settings.type);
                }
                else
                {
                    li.line = new VectorLine(settings.name, pointsOffset, settings.width * widthMultiplier, settings.type);
                }
            
                // Draw3DAuto makes Vectrosity redraw the line every frame, so later edits to
                // points3 appear without an explicit draw call.
                li.line.Draw3DAuto();

                lines.Add(li);
            }

            li = lines[0];

            if (smooth)
            {
                // MakeSpline writes into existing slots, so the list is resized to exactly
                // newLineDivision + 1 whenever that count has changed.
                if (li.line.points3.Count != newLineDivision + 1)
                {
                    li.line.points3 = new List<Vector3>(new Vector3[newLineDivision + 1]);
                }
                li.line.MakeSpline(pointsOffset.ToArray(), newLineDivision, settings.loop);
            }
            else
            {
                li.line.points3 = pointsOffset;
            }
        }
        else
        {
            li = new VectorLineInfo();

            if (smooth)
            {
                // Preallocated with newLineDivision + 1 vertices for MakeSpline to fill.
                li.line = new VectorLine(settings.name, new List<Vector3>(new Vector3[newLineDivision + 1]), settings.width * widthMultiplier, settings.type);
            }
            else
            {
                li.line = new VectorLine(settings.name, pointsOffset, settings.width * widthMultiplier, settings.type);
            }

            li.line.Draw3DAuto();

            lines.Add(li);

            if (smooth)
            {
                li.line.MakeSpline(pointsOffset.ToArray(), newLineDivision, settings.loop);
            }
        }

        // Stored by reference, so later changes the caller makes to this list are seen by
        // ReapplySettings.
        li.sourcePoints = points;

        if (li.localPoints == null)
        {
            li.localPoints = new List<Vector3>();
        }

        // Reuses the existing list when the sizes match, which avoids reallocating it on every
        // update.
        if (li.localPoints.Count != li.line.points3.Count)
        {
            li.localPoints.Clear();
            for (int i = 0; i < li.line.points3.Count; i++)
            {
                li.localPoints.Add(li.line.points3[i]);
            }
        }
        else
        {
            for (int i = 0; i < li.line.points3.Count; i++)
            {
                li.localPoints[i] = li.line.points3[i];
            }
        }

        li.settingsLast = settings;
        li.selected = selected;
        li.id = id;
        li.key = key;

        li.line.layer = Constants.EnvironmentLayer;
        li.line.material = settings.material != null ? settings.material : defaultMaterial;
        if (settings.texture != null) li.textureLast = settings.texture;
        li.line.continuousTexture = settings.continuousTexture;
        if (settings.textureScaleUsed) li.line.textureScale = settings.textureScale;
        li.line.joins = settings.joins;
        // Cached here because RepaintLine skips any line without a renderer.
        li.renderer = li.line.rectTransform.gameObject.GetComponent<MeshRenderer>();
        li.line.rectTransform.SetParent(holder);

        // The color argument is left at its default, so the line is tinted with its cached
        // colorLast, white for a new line.
        RepaintLine(li, settings, fillXFrom, fillXTo, fillYFrom, fillYTo, transitionXFrom, transitionXTo, transitionYFrom, transitionYTo);
    }

    /// <summary>
    /// Pushes shader values for one line through the shared property block and caches them on li.
    /// It returns early for an inactive line, so a hidden line keeps both its old shader values and
    /// its old cache. A color of (0,0,0,0), which is the default, is read as no color and colorLast
    /// is used instead.
    /// </summary>
    void RepaintLine(VectorLineInfo li, VectorLineSettings settings, float fillXFrom = 0f, float fillXTo = 1f, float fillYFrom = 0f, float fillYTo = 1f, float transitionXFrom = 0.1f, float transitionXTo = 0.1f, float transitionYFrom = 0.1f, float transitionYTo = 0.1f, Color color = default(Color))
    {
        if (li == null || li.line == null || !li.line.rectTransform.gameObject.activeSelf || li.renderer == null) return;

        mpb.Clear();
        if (color == default(Color))
        {
            mpb.SetColor(shaderID_TintColor, li.colorLast);
        }
        else
        {
            mpb.SetColor(shaderID_TintColor, color);
        }
        mpb.SetFloat(shaderID_Brightness, settings.brightness);
        // Packs the x range and then the y range: for example, fill 0 to 0.5 in x with full y
        // gives (0, 0.5, 0, 1).
        mpb.SetVector(shaderID_FillExtents, new Vector4(fillXFrom, fillXTo, fillYFrom, fillYTo));
        mpb.SetVector(shaderID_FillTransitions, new Vector4(transitionXFrom, transitionXTo, transitionYFrom, transitionYTo));
        if (li.textureLast != null) mpb.SetTexture(shaderID_Texture, li.textureLast);

        li.fillXFromLast = fillXFrom;
        li.fillXToLast = fillXTo;
        li.fillYFromLast = fillYFrom;
        li.fillYToLast = fillYTo;
        li.transitionXFromLast = transitionXFrom;
        li.transitionXToLast = transitionXTo;
        li.transitionYFromLast = transitionYFrom;
        li.transitionYToLast = transitionYTo;
        // Cached only when a color is given, so later default-color repaints reuse it.
        if (color != default(Color)) li.colorLast = color;

        li.renderer.SetPropertyBlock(mpb);
    }
    #endregion

    #region Cleanup
    /// <summary>
    /// Destroys border and path lines but keeps the list objects for reuse.
    /// </summary>
    public void ClearEverything()
    {
        ClearLines(linesBorders);
        ClearLines(linesPathAfter);
        ClearLines(linesPathBefore);
    }

    /// <summary>
    /// Destroys every line in a primary list and empties that list. Passing linesFromLastSearch
    /// logs an error, because that buffer only holds references: clearing it would destroy the
    /// lines yet leave their entries in the primary list.
    /// </summary>
    void ClearLines(List<VectorLineInfo> lines)
    {
        if (!Application.isPlaying) return;
        if (lines == null) return;
        if (lines.Count == 0) return;
        if(lines == linesFromLastSearch) Debug.LogError("Detected destruction of lines in a filter results list: this wouldn't correctly clear the primary line collection, use ClearLinesMatchingFilter instead!");

        for (int i = 0; i < lines.Count; i++)
        {
            VectorLineInfo li = lines[i];
            if (li != null && li.line != null)
            {
                VectorLine.Destroy(ref li.line);
            }
        }

        lines.Clear();
    }

    /// <summary>
    /// Removes and destroys the lines whose id and key both match. invalidID or a null key acts as
    /// a wildcard, so a call with neither removes every line. Matches are first gathered into
    /// linesFromLastRemoval so that lines is not changed while it is being scanned.
    /// </summary>
    void ClearLinesMatchingFilter(List<VectorLineInfo> lines, int id = IDUtility.invalidID, string key = null)
    {
        if (!Application.isPlaying) return;          
        if (lines == null) return;
        if (lines.Count == 0) return;

        if (linesFromLastRemoval == null)
        {
            linesFromLastRemoval = new List<VectorLineInfo>();
        }
        else
        {
            linesFromLastRemoval.Clear();
        }

        bool ignoreID = (id == IDUtility.invalidID);
        bool ignoreKey = (key == null);

        for (int i = 0, iCount = lines.Count; i < iCount; i++)
        {
            VectorLineInfo li = lines[i];
            if (li != null)
            {
                bool matchFoundForID = (ignoreID || id == li.id);
                // string.Equals gives false when a stored key is null and a non-null key is asked
                // for, so unkeyed lines never match a key query.
                bool matchFoundForKey = (ignoreKey || string.Equals(key, li.key));
                if (matchFoundForID && matchFoundForKey)
                {
                    linesFromLastRemoval.Add(li);
                }
            }
        }

        for (int i = 0, iCount = linesFromLastRemoval.Count; i < iCount; i++)
        {
            VectorLineInfo info = linesFromLastRemoval[i];
            lines.Remove(info);
            if (info.line != null)
            {
                VectorLine.Destroy(ref info.line);
            }
        }
    }

    /// <summary>
    /// Returns the lines matching id and key, using the same wildcard rules as
    /// ClearLinesMatchingFilter. The result is the shared linesFromLastSearch buffer, emptied on
    /// the next call, so a caller must finish with it before filtering again. A null input gives an
    /// empty list, never null.
    /// </summary>
    List<VectorLineInfo> FilterLines(List<VectorLineInfo> lines, int id = IDUtility.invalidID, string key = null)
    {
        if (linesFromLastSearch == null)
        {
            linesFromLastSearch = new List<VectorLineInfo>();
        }
        else
        {
            linesFromLastSearch.Clear();
        }

        bool ignoreID = (id == IDUtility.invalidID);
        bool ignoreKey = (key == null);

        if (lines != null)
        {
            for (int i = 0, iCount = lines.Count; i < iCount; i++)
            {
                VectorLineInfo li = lines[i];
                if (li != null)
                {
                    bool matchFoundForID = (ignoreID || id == li.id);
                    bool matchFoundForKey = (ignoreKey || string.Equals(key, li.key));
                    if (matchFoundForID && matchFoundForKey)
                    {
                        linesFromLastSearch.Add(li);
                    }
                }
            }
        }

        return linesFromLastSearch;
    }
    #endregion

    #region Data
    /// <summary>
    /// Public entry point that reapplies settings to border lines only.
    /// </summary>
    public void ReapplySettings(VectorLineSettings settings)
    {
        Debug.Log("Applying " + settings.name);
        ReapplySettings(settings, linesBorders);
    }

    /// <summary>
    /// Only lines whose settingsLast is this same object are updated; others are logged and
    /// skipped.
    /// </summary>
    void ReapplySettings(VectorLineSettings settings, List<VectorLineInfo> lines)
    {
        for (int i = 0; i < lines.Count; i++)
        {
            VectorLineInfo li = lines[i];
            if (li.settingsLast == settings)
            {
                ReapplySettings(settings, li);
            }
            else
            {
                Debug.Log($"Skipping line {i}, settings mismatch: {li.settingsLast.name} instead of {settings.name}");
            }
        }
    }

    /// <summary>
    /// Copies material, texture, scale and joins from settings onto an existing line, then repaints
    /// it with the default fill and transition values and its cached color. Offsets are recomputed
    /// from sourcePoints only for non-smooth lines; smooth lines keep their current spline and a
    /// warning is logged.
    /// </summary>
    void ReapplySettings(VectorLineSettings settings, VectorLineInfo li)
    {
        Debug.Log("Applying " + settings.name + " to " + li.line.rectTransform.name);
        li.settingsLast = settings;
        li.line.material = settings.material != null ? settings.material : defaultMaterial;
        if (settings.texture != null) li.textureLast = settings.texture;
        li.line.continuousTexture = settings.continuousTexture;
        if (settings.textureScaleUsed) li.line.textureScale = settings.textureScale;
        li.line.joins = settings.joins;
        RepaintLine(li, settings);

        if (!settings.smooth)
        {
            li.line.points3 = GetOffsetPoints(settings, li.sourcePoints);
            Debug.Log($"Applying offset to line with settings {settings.name}: {li.line.rectTransform.name} | Right offset: {settings.rightOffset} | Vertical offset: {settings.verticalOffset}");
        }
        else
        {
            Debug.LogWarning("Can't reapply offset points for smooth lines");
        }
    }

    /// <summary>
    /// Returns a new list of points raised by verticalOffset and pushed sideways by rightOffset,
    /// without changing the input. The sideways direction at each point is horizontal and
    /// perpendicular to the average of the flattened incoming and outgoing directions, with the
    /// first and last points treated as neighbours of each other. For example, on a straight run
    /// along +X the average is (1, 0, 0), and crossing it with up gives an offset direction of (0,
    /// 0, 1).
    /// </summary>
    List<Vector3> GetOffsetPoints(VectorLineSettings settings, List<Vector3> points)
    {
        bool smooth = settings.smooth;
        if (points.Count == 2 && smooth) smooth = false;
        Vector3 p, pLast, pNext;
        p = pLast = pNext = Vector3.zero;
        Vector3 verticalOffset = new Vector3(0f, settings.verticalOffset, 0f);

        List<Vector3> mulch = new List<Vector3>(points.Count);

        // When there is no sideways offset, the direction math is skipped and only the vertical
        // offset is added.
        if (!UtilityMath.RoughlyEqual(settings.rightOffset, 0f))
        {
            int pLastIndex = points.Count - 1;
            for (int i = 0, iCount = points.Count; i < iCount; i++)
            {
                p = points[i];
                pNext = i < pLastIndex ? points[i + 1] : points[0];
                pLast = i > 0 ? points[i - 1] : points[pLastIndex];

                Vector3 dirFromPrevious = UtilityVector3.Flatten(p - pLast).normalized;
                Vector3 dirToNext = UtilityVector3.Flatten(pNext - p).normalized;
                Vector3 dirFinal = Vector3.Cross(((dirFromPrevious + dirToNext) * 0.5f).normalized, Vector3.up);
                mulch.Add(p + dirFinal * settings.rightOffset + verticalOffset);
            }
        }
        else
        {
            for (int i = 0, iCount = points.Count; i < iCount; i++)
            {
                mulch.Add(points[i] + verticalOffset);
            }
        }

        if (smooth)
        {
            // The smooth branch builds a new list from the offset points. Interior points level in
            // height with both neighbours are pulled toward their neighbours' midpoint by
            // lineSmoothing, so flat runs curve more gently.
            bool useMid = false;
            List<Vector3> pointsInStraightLines = new List<Vector3>(mulch.Count);
            for (int i = 0, iCount = points.Count; i < iCount; i++)
            {
                p = mulch[i];

                useMid = false;
                // The first and last points are always kept exactly as they are.
                if (i > 0 && i < iCount - 1)
                {
                    pNext = mulch[i + 1];
                    // pLast is the previous offset point, carried over from the prior iteration,
                    // and heights are compared exactly, so only perfectly level runs are eased.
                    if (pLast.y == p.y && p.y == pNext.y)
                    {
                        useMid = true;
                        pointsInStraightLines.Add(Vector3.Lerp(p, (pLast + pNext) / 2f, lineSmoothing));
                    }
                }

                if (!useMid) pointsInStraightLines.Add(p);

                pLast = p;
            }
            mulch = pointsInStraightLines;
        }

        // A straight looped line is closed by repeating its first point; smooth lines instead pass
        // settings.loop to MakeSpline in CreateLine.
        if (!smooth && settings.loop) mulch.Add(mulch[0]);

        return mulch;
    }
    #endregion

    #region Static Functions
    /// <summary>
    /// Shows or hides all lines at once through the holder, while each line keeps its own active
    /// state underneath.
    /// </summary>
    public static void SetVisible(bool visible)
    {
        if (!Application.isPlaying || ins == null || ins.holder == null) return;
        ins.holder.gameObject.SetActive(visible);
    }

    /// <summary>
    /// Changes only the lines whose active state differs from visible, and skips lines whose object
    /// is gone.
    /// </summary>
    void SetLinesVisible(List<VectorLineInfo> lines, bool visible)
    {
        if (lines == null) return;
        for (int i = 0, iCount = lines.Count; i < iCount; i++)
        {
            VectorLineInfo li = lines[i];
            if (li.line == null || li.line.rectTransform == null) continue;

            if (li.line.rectTransform.gameObject.activeSelf != visible)
            {
                li.line.rectTransform.gameObject.SetActive(visible);
            }      
        }
    }

    void SetLineVisible(VectorLineInfo li, bool visible)
    {
        if (li.line == null || li.line.rectTransform == null) return;

        if (li.line.rectTransform.gameObject.activeSelf != visible)
        {
            li.line.rectTransform.gameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Makes sure a border exists for this key and recolors it. The first call for a key builds two
    /// lines from the same border, one with each contour setting; later calls for that key only
    /// repaint and leave the geometry as it was first built. Both lines get settingsBorders
    /// brightness and a faction color that depends on selected.
    /// </summary>
    public static void OnProvinceChanged(string key, List<Vector3> border, string faction, bool selected)
    {
        if (!Application.isPlaying || ins == null) return;

        if (border == null)
        {
            return;
        }
        // Fewer than three points cannot enclose a province, so such borders are ignored.
        if (border.Count < 3)
        {
            return;
        }

        Color color = DataHelperUI.GetFactionColor("ProvinceBorder", faction, selected);
        // invalidID acts as a wildcard here, so border lines are found by key alone.
        List<VectorLineInfo> filteredLines = ins.FilterLines(ins.linesBorders, IDUtility.invalidID, key);

        if (filteredLines == null || filteredLines.Count == 0)
        {
            // selected is passed as false here; selection only affects the color applied below.
            ins.CreateLine(ref ins.linesBorders, ins.settingsBorderContour1, border, false, IDUtility.invalidID, key);
            ins.CreateLine(ref ins.linesBorders, ins.settingsBorderContour2, border, false, IDUtility.invalidID, key);
            filteredLines = ins.FilterLines(ins.linesBorders, IDUtility.invalidID, key);
        }

        foreach (VectorLineInfo li in filteredLines)
        {
            ins.RepaintLine(li, ins.settingsBorders, 0f, 1f, 0f, 1f, 0.1f, 0.1f, 0.1f, 0.1f, color);
        }
    }

    /// <summary>
    /// Keeps one line per id that shows the rest of the path: it starts at posCurrent and continues
    /// with points from nextPtIndex onward. For example, with 5 points and nextPtIndex 3 the line
    /// becomes posCurrent, points[3], points[4]. The offset from settingsPath is applied only when
    /// the line is first created; later updates write the raw points.
    /// </summary>
    public static void OnPathChanged(int id, List<Vector3> points, int nextPtIndex, Vector3 posCurrent)
    {
        if (!Application.isPlaying || ins == null) return;
        if (points == null) return;
        if (points.Count < 2) return;

        List<VectorLineInfo> filteredLine = ins.FilterLines(ins.linesPathAfter, id);
        if (filteredLine == null || filteredLine.Count == 0)
        {
            ins.CreateLine(ref ins.linesPathAfter, ins.settingsPath, points, false, id);
            filteredLine = ins.FilterLines(ins.linesPathAfter, id);
        }

        List<Vector3> pointsUpdated = filteredLine[0].line.points3;
        pointsUpdated.Clear();
        pointsUpdated.Add(posCurrent);
        for (int i = nextPtIndex; i < points.Count; i++)
        {
            pointsUpdated.Add(points[i]);
        }
        filteredLine[0].line.points3 = pointsUpdated;
    }

    /// <summary>
    /// Destroys and removes every path line with this id.
    /// </summary>
    public static void OnPathRemoved(int id)
    {
        if (!Application.isPlaying || ins == null) return;

        ins.ClearLinesMatchingFilter(ins.linesPathAfter, id);
    }
    #endregion
}
