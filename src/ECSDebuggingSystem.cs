/*
 * Draws a screen-space debug label over each live combat entity that has both a position and an
 * Id. Start builds the entity group, the string builder and the canvas references. On each
 * LateUpdate with debugBasicCombatData on, VerifyPool makes sure there are enough prefab Text
 * labels and hides them all. GetNextLabel then hands them out one per entity, and each label is
 * moved to the entity's screen position. Labels for entities behind the camera stay hidden. ID and
 * position text appears only near the mouse and only when updateText is set.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Text;
using Entitas;

public class ECSDebuggingSystem : MonoBehaviour {
    [Header("Configuration")]
    public GameObject uiPrefab;
    [Header("Options")]
    public bool debugBasicCombatData = false;
    public bool updateText = false;

    private IGroup<CombatEntity> _combatEntityGroup;

    private List<Text> _labels;
    private RectTransform _uiRect;
    private Camera _uiCamera;
    private Canvas _uiCanvas;
    public float mouseThreshold = 100f;
    public int labelLimit = 500;

    Vector2 canvasSize;

    private void Start()
    {
        // The group matches combat entities having Position and Id but not Destroyed, and it stays
        // current as entities change.
        _combatEntityGroup = Contexts.sharedInstance.combat.GetGroup(CombatMatcher
            .AllOf(CombatMatcher.Position, CombatMatcher.Id)
            .NoneOf(CombatMatcher.Destroyed));

        _debuggingBuilder = new System.Text.StringBuilder();
        _uiCanvas = GetComponent<Canvas>();

        _uiRect = _uiCanvas.transform as RectTransform;
        _uiCamera = _uiCanvas.worldCamera;
        canvasSize = new Vector2(_uiCanvas.pixelRect.width, _uiCanvas.pixelRect.height);
    }

    private static List<CombatEntity> entityBuffer = new List<CombatEntity>();
    private static Transform _labelParent;
    private static int _currentId = 0;
    private static StringBuilder _debuggingBuilder;
    private const string defaultText = "()";
    
    /// <summary>
    /// Round-robin cursor that wraps at the smaller of labelLimit and the pool size. With
    /// labelLimit 500 and 600 entities, entities 500 to 599 get labels 0 to 99 again, so those
    /// labels end up on the later entities.
    /// </summary>
    public Text GetNextLabel() {
        var result = _labels[_currentId];
        _currentId++;
        if (_currentId >= Mathf.Min(labelLimit, _labels.Count)) {
            _currentId = 0;
        }

        return result;
    }

    /// <summary>
    /// Runs every debug frame. It hides every existing label, so labels of departed entities stay
    /// off. It instantiates only the missing labels, up to min(count, labelLimit), and resets the
    /// cursor so entity 0 gets label 0. The pool never shrinks.
    /// </summary>
    public void VerifyPool(int count) {
        if (count > labelLimit) {
            count = labelLimit;
        }

        if (_labels == null) {
            _labels = new List<Text>(labelLimit);
        }

        int currentCount = _labels.Count;
        for (int i = 0; i < currentCount; i++) {
            _labels[i].enabled = false;
        }

        for (int i = currentCount; i < count; i++) {
            var label = Instantiate(uiPrefab).GetComponent<Text>();
            label.enabled = false;
            label.transform.SetParent(_uiRect.transform);
            label.text = defaultText;
            _labels.Add(label);
        }

        _currentId = 0;
    }

    private void LateUpdate()
    {
        var entities = _combatEntityGroup.GetEntities(entityBuffer);
        var gameCamera = Camera.main;

        // With no main camera nothing is updated, and labels keep whatever state they had.
        if (gameCamera == null) {
            return;
        }
        
        //get canvas size in pixels
        canvasSize = new Vector2(_uiCanvas.pixelRect.width, _uiCanvas.pixelRect.height);
        var mousePos = Input.mousePosition;

        if (debugBasicCombatData) {
            VerifyPool(entities.Count);
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];
                var label = GetNextLabel();
                var screenPos = gameCamera.WorldToScreenPoint(entity.position.v);
                // A negative z means the point lies behind the camera, where the projected x and y
                // are meaningless, so the label stays hidden.
                if (screenPos.z < 0)
                {
                    if (label.enabled)
                    {
                        label.enabled = false;
                    }
                    continue;
                }
                if (!label.enabled)
                {
                    label.enabled = true;
                }

                label.transform.position = screenPos;

                // The mouse position has z 0 while screenPos.z is the camera depth, so depth adds
                // to the distance. An entity 150 units away directly under the cursor exceeds a
                // threshold of 100.
                if (Vector3.Distance(mousePos, screenPos) <= mouseThreshold && updateText)
                {
                    _debuggingBuilder.Clear();
                    _debuggingBuilder.Append(string.Format("ID:{0} Pos:{1} ", entity.id.id, entity.position.v));
                    label.text = _debuggingBuilder.ToString();
                }
                else
                {
                    if (label.text != defaultText)
                    {
                        label.text = defaultText;
                    }
                }
            }
        }
    }
}
