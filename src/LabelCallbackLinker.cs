using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class extends UILabel with functionality of embedding BBCode-adopted links in the text (with tag 'url'), 
/// catch link-clicks and handle it with real predefined callbacks.
/// </summary>
public class LabelCallbackLinker : MonoBehaviour
{
    public bool logEvents;

    #region Initialization

    Dictionary<string, UICallback> callbacksOnClick = new Dictionary<string, UICallback>();

    UILabel label;
    bool labelFound;
    bool initialized = false;

    /// <summary>
    /// Runs once and caches the label lookup, so a UILabel added later is never picked up.
    /// </summary>
    void CheckInit()
    {
        if (initialized)
            return;

        label = GetComponent<UILabel>();
        labelFound = label != null;
        initialized = true;

        if (labelFound)
        {
            // NGUI sends press events only to objects with a collider, so one is added and sized
            // to the text.
            if (!label.hasBoxCollider)
            {
                label.gameObject.AddComponent<BoxCollider>();
                label.ResizeCollider();
            }

            // Guarded by initialized, so the handler is subscribed only once.
            UIEventListener.Get(gameObject).onPress += OnPressEvent;
        }
    }

    /// <summary>
    /// Registers callback on click event of the link with given link key.
    /// </summary>
    public void RegisterURLCallback(string key, UICallback callback)
    {
        // Empty keys and null callbacks are ignored without any message.
        if (string.IsNullOrEmpty(key) || callback == null)
            return;

        CheckInit();
        
        // If there is no UILabel on this object, registrations are dropped.
        if (!labelFound)
            return;
        
        // Registering an existing key replaces its callback.
        if (!callbacksOnClick.ContainsKey(key))
            callbacksOnClick.Add(key, callback);
        else
            callbacksOnClick[key] = callback;
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Handles link-click events on the label, detects link key at click-position and calls registered callback with that key, if exists.
    /// </summary>
    /// <param name="reference">Reference.</param>
    /// <param name="isDown">If set to <c>true</c> is down.</param>
    protected virtual void OnPressEvent(GameObject reference, bool isDown)
    {
        // Acts on press down only; the release is ignored.
        if (!isDown)
            return;

        if(logEvents)
            Debug.Log($"{gameObject.name}: Click detected in LabelCallbackLinker | Callbacks: {callbacksOnClick?.Count}");

        CheckInit();

        if (!labelFound)
            return;

        if (callbacksOnClick == null || callbacksOnClick.Count == 0)
            return;

        // Resolves the url tag under the last touch or click point.
        var key = label.GetUrlAtPosition(UICamera.lastWorldPosition);

        if (string.IsNullOrEmpty(key))
            return;

        UICallback callback;

        // Keys that are unregistered or mapped to null are ignored.
        if (!callbacksOnClick.TryGetValue(key, out callback) || callback == null)
            return;

        callback.Invoke();
    }
    #endregion
}
