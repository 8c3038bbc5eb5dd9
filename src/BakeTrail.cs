/*
 * Turns the trail on this object into a static mesh when Space is pressed. It copies the trail's
 * current mesh and materials onto a newly added mesh filter and renderer, then removes both the
 * trail and this script, so a frozen shape stays behind.
 */
using UnityEngine;

[RequireComponent(typeof(Ara.AraTrail))]
public class BakeTrail : MonoBehaviour {

    private Ara.AraTrail trail;

    private void Awake () {
        trail = GetComponent<Ara.AraTrail>();
    }

    private void Update () {
        if (Input.GetKeyDown(KeyCode.Space)) {
            Bake();
        }
    }

    private void Bake () {
        var meshFilter = gameObject.AddComponent<MeshFilter>();
        var renderer = gameObject.AddComponent<MeshRenderer>();
        // AddComponent returns null when the object already has a component of that kind, so
        // baking goes ahead only if both could be added.
        if (meshFilter != null && renderer != null) {
            // Instantiate gives the new filter its own copy of the trail's mesh instead of sharing
            // the trail's instance.
            meshFilter.mesh = Instantiate(trail.mesh);
            renderer.materials = trail.materials;

            // Removing this script as well means further Space presses cannot bake a second time.
            Destroy(this);
            Destroy(trail);
        }else {
            Debug.LogError("[BakeTrail]: Could not bake the trail because the object already had a MeshRenderer.");
        }
    }
}
