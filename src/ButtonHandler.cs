/*
 * Repeats an action while a UI element is held down. Pointer down sets a flag, pointer up or
 * leaving the element clears it, and each frame the flag is set the method named by invoke is
 * called on script.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ButtonHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler {

    public MonoBehaviour script;
    public string invoke;
    private bool pointerDown;

    // Update is called once per frame
    void Update() {
        if (pointerDown) {
            // Invoke looks up the method by its string name, so renaming the target method without
            // updating invoke silently breaks the call.
            script.Invoke(invoke, 0.0f);
        }
    }

    public void OnPointerDown(PointerEventData eventData) {
        pointerDown = true;
    }

    public void OnPointerUp(PointerEventData eventData) {
        pointerDown = false;
    }

    public void OnPointerExit(PointerEventData eventData) {
        pointerDown = false;
    }
}
