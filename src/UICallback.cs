/*
 * Wraps one delegate together with the argument it will receive, so UI code can store a call now
 * and run it later with no parameters. A private type tag decides which delegate Invoke calls, and
 * only the constructors or the Setup methods set it. A Setup call does not clear the other
 * delegate fields. argumentObject is shared between the Object and ObjectPair forms.
 */
using UnityEngine;
using System;

[Serializable]
public class UICallback
{
    public enum Type
    {
        Void,
        Bool,
        Int,
        Float,
        Object,
        ObjectPair
    }
    /// <summary>
    /// Assigning a delegate field directly leaves this tag unchanged, so Invoke keeps calling the
    /// delegate that matches the last Setup call.
    /// </summary>
    private Type type;

    public Action action;
    public Action<bool> actionBool;
    public Action<float> actionFloat;
    public Action<int> actionInt;
    public Action<object> actionObject;
    public Action<object, object> actionObjectPair;

    public bool argumentBool;
    public int argumentInt;
    public float argumentFloat;
    public object argumentObject;
    public object argumentObjectSecondary;

    public UICallback(Action action)
    {
        SetupCallbackVoid(action);
    }
    public UICallback(Action<bool> actionBool, bool argumentBool)
    {
        SetupCallbackBool(actionBool, argumentBool);
    }
    public UICallback(Action<int> actionInt, int argumentInt)
    {
        SetupCallbackInt(actionInt, argumentInt);
    }
    public UICallback(Action<float> actionFloat, float argumentFloat)
    {
        SetupCallbackFloat(actionFloat, argumentFloat);
    }
    /// <summary>
    /// When only a delegate is passed, the stored argument is null.
    /// </summary>
    public UICallback(Action<object> actionObject, object argumentObject = null)
    {
        SetupCallbackObject(actionObject, argumentObject);
    }
    public UICallback(Action<object, object> actionObjectPair, object argumentObject, object argumentObjectSecondary)
    {
        SetupCallbackObjectPair(actionObjectPair, argumentObject, argumentObjectSecondary);
    }

    public void SetupCallbackVoid(Action action)
    {
        this.type = Type.Void;
        this.action = action;
    }
    public void SetupCallbackBool(Action<bool> actionBool, bool argumentBool)
    {
        this.type = Type.Bool;
        this.actionBool = actionBool;
        this.argumentBool = argumentBool;
    }
    public void SetupCallbackInt(Action<int> actionInt, int argumentInt)
    {
        this.type = Type.Int;
        this.actionInt = actionInt;
        this.argumentInt = argumentInt;
    }
    public void SetupCallbackFloat(Action<float> actionFloat, float argumentFloat)
    {
        this.type = Type.Float;
        this.actionFloat = actionFloat;
        this.argumentFloat = argumentFloat;
    }
    public void SetupCallbackObject(Action<object> actionObject, object argumentObject)
    {
        this.type = Type.Object;
        this.actionObject = actionObject;
        this.argumentObject = argumentObject;
    }
    /// <summary>
    /// This reuses argumentObject as the first argument, so switching between the Object and
    /// ObjectPair forms overwrites it.
    /// </summary>
    public void SetupCallbackObjectPair(Action<object, object> actionObjectPair, object argumentObject, object argumentObjectSecondary)
    {
        this.type = Type.ObjectPair;
        this.actionObjectPair = actionObjectPair;
        this.argumentObject = argumentObject;
        this.argumentObjectSecondary = argumentObjectSecondary;
    }

    /// <summary>
    /// Only the delegate that matches the tag runs, with its stored argument. If that delegate is
    /// null, the call does nothing.
    /// </summary>
    public void Invoke()
    {
        switch (type)
        {
            case Type.Void: { if (action != null) action.Invoke(); break; }
            case Type.Bool: { if (actionBool != null) actionBool.Invoke(argumentBool); break; }
            case Type.Int: { if (actionInt != null) actionInt.Invoke(argumentInt); break; }
            case Type.Float: { if (actionFloat != null) actionFloat.Invoke(argumentFloat); break; }
            case Type.Object: { if (actionObject != null) actionObject.Invoke(argumentObject); break; }
            case Type.ObjectPair: { if (actionObjectPair != null) actionObjectPair.Invoke(argumentObject, argumentObjectSecondary); break; }
        }
    }
}
