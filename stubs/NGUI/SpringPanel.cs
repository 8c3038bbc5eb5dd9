// Stand-in for NGUI's SpringPanel: eases a panel's position to a target each frame, moving its clip window back so the view stays.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class SpringPanel : MonoBehaviour
{
    public Vector3 target = Vector3.zero;
    public float strength = 10f;

    public delegate void OnFinished();
    public OnFinished onFinished;

    private void Update()
    {
        float delta = Time.unscaledDeltaTime;
        Vector3 before = transform.localPosition;
        // Closes a share of the gap each frame that grows with strength and frame time.
        Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * delta));
        bool done = (after - target).sqrMagnitude < 0.01f;
        if (done)
            after = target;
        transform.localPosition = after;
        UIPanel panel = GetComponent<UIPanel>();
        if (panel != null)
        {
            Vector3 offset = after - before;
            panel.clipOffset -= new Vector2(offset.x, offset.y);
        }
        if (done)
        {
            enabled = false;
            onFinished?.Invoke();
        }
    }
}
