/*
 * Applies a serialized list of object and HideFlags pairs each time the component is enabled, or
 * on demand from the Apply context menu.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SetHideFlags : MonoBehaviour {

    private void OnEnable()
    {
        Apply();
    }

    [ContextMenu("Apply")]
    public void Apply() {

        for(int i = 0; i < pairs.Count; i++) {

            // Entries with no Transform assigned are skipped so the rest still apply.
            if(pairs[i].gameObject == null) {
                continue;
            }

            pairs[i].gameObject.hideFlags = pairs[i].flag;
        }    
    } 

    public List<ObjectFlagPair> pairs = new List<ObjectFlagPair>();

    [System.Serializable]
    public class ObjectFlagPair {
        public Transform gameObject;
        public HideFlags flag;
    }
    
}
