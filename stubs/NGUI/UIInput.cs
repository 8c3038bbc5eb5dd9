// Stand-in for NGUI's UIInput: keeps the text field's value and selection and runs its change and submit handlers; reads no keyboard.
using System.Collections.Generic;
using UnityEngine;

public class UIInput : MonoBehaviour
{
    public enum OnReturnKey { Default, Submit, NewLine }

    /// <summary>The input whose handlers are running.</summary>
    public static UIInput current;

    public UILabel label;
    public OnReturnKey onReturnKey = OnReturnKey.Default;
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] private string mValue;

    /// <summary>Setting a different value shows it on the label and runs the change handlers.</summary>
    public string value
    {
        get => mValue ?? "";
        set
        {
            if (value == null)
                value = "";
            if (characterLimit > 0 && value.Length > characterLimit)
                value = value.Substring(0, characterLimit);
            if (mValue == value)
                return;
            mValue = value;
            if (label != null)
                label.text = value;
            ExecuteOnChange();
        }
    }

    public bool isSelected
    {
        get => UICamera.selectedObject == gameObject;
        set
        {
            if (value)
                UICamera.selectedObject = gameObject;
            else if (UICamera.selectedObject == gameObject)
                UICamera.selectedObject = null;
        }
    }

    /// <summary>Runs the submit handlers, as the return key does.</summary>
    public void Submit()
    {
        if (current != null)
            return;
        current = this;
        EventDelegate.Execute(onSubmit);
        current = null;
    }

    protected void ExecuteOnChange()
    {
        if (current != null)
            return;
        current = this;
        EventDelegate.Execute(onChange);
        current = null;
    }

    public void RemoveFocus()
    {
        isSelected = false;
    }
}
