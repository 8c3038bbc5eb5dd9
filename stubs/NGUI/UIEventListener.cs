// Stand-in for NGUI's UIEventListener: keeps the handlers registered on an object and calls them when its events are sent.
using UnityEngine;

/// <summary>
/// Each private On method receives an event message and passes the listener's own GameObject, plus
/// any argument, to the matching public delegate when one is set. Get reuses the listener already
/// on an object or adds one, so repeated calls return the same component.
/// </summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void FloatDelegate(GameObject go, float delta);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);
    public delegate void ObjectDelegate(GameObject go, GameObject obj);
    public delegate void KeyCodeDelegate(GameObject go, KeyCode key);

    public object parameter;

    public VoidDelegate onSubmit;
    public VoidDelegate onClick;
    public VoidDelegate onDoubleClick;
    public BoolDelegate onHover;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;
    public FloatDelegate onScroll;
    public VoidDelegate onDragStart;
    public VectorDelegate onDrag;
    public VoidDelegate onDragOver;
    public VoidDelegate onDragOut;
    public VoidDelegate onDragEnd;
    public ObjectDelegate onDrop;
    public KeyCodeDelegate onKey;

    // The events the UI camera sends to the object under the pointer; each hands on to the handlers.
    private void OnSubmit() { onSubmit?.Invoke(gameObject); }
    private void OnClick() { onClick?.Invoke(gameObject); }
    private void OnDoubleClick() { onDoubleClick?.Invoke(gameObject); }
    private void OnHover(bool isOver) { onHover?.Invoke(gameObject, isOver); }
    private void OnPress(bool isPressed) { onPress?.Invoke(gameObject, isPressed); }
    private void OnSelect(bool selected) { onSelect?.Invoke(gameObject, selected); }
    private void OnScroll(float delta) { onScroll?.Invoke(gameObject, delta); }
    private void OnDragStart() { onDragStart?.Invoke(gameObject); }
    private void OnDrag(Vector2 delta) { onDrag?.Invoke(gameObject, delta); }
    private void OnDragOver() { onDragOver?.Invoke(gameObject); }
    private void OnDragOut() { onDragOut?.Invoke(gameObject); }
    private void OnDragEnd() { onDragEnd?.Invoke(gameObject); }
    private void OnDrop(GameObject go) { onDrop?.Invoke(gameObject, go); }
    private void OnKey(KeyCode key) { onKey?.Invoke(gameObject, key); }

    /// <summary>The listener on this object, added if it has none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null)
            listener = go.AddComponent<UIEventListener>();
        return listener;
    }

    public static UIEventListener Get(Component component)
    {
        return Get(component.gameObject);
    }
}
