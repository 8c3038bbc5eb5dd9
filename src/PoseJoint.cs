#pragma warning disable 0649

using UnityEngine;

/// <summary>
/// Marker found by PoseManager.UpdateJoints to list the joints that poses store.
/// </summary>
public class PoseJoint : MonoBehaviour
{
	// Start is called before the first frame update
	void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
