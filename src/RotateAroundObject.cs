using UnityEngine;

public class RotateAroundObject : MonoBehaviour {


    public Transform pivot;
    public float speed;

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
     // Orbits around world up through the pivot. The pivot must be assigned, or this throws every
     // frame.
     transform.RotateAround(pivot.position,Vector3.up , speed * SwitchedTime.deltaTime );
    }
}
