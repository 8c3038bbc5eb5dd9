using UnityEngine;



public class RotateOverTime : MonoBehaviour { 

    public float rotationSpeed;
    public bool useDeltaTime = true;
    //get the rotation axis
    public Vector3 rotationAxis;
    //this quaternion determines the next angle
    Quaternion offsetRotation;

    void Awake() {
	
	}
	
	// Update is called once per frame
	void Update () {



        //based on the rotation axis (x,y,z), find the quaternion that is about the current object rotation
        offsetRotation = Quaternion.Euler(rotationAxis * 45);

        if (useDeltaTime)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, transform.rotation * offsetRotation, rotationSpeed * Time.deltaTime);
        }

        else
        {
            // Without deltaTime, rotationSpeed means degrees per frame, so speed follows the frame
            // rate.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, transform.rotation * offsetRotation, rotationSpeed);
        }

    }
}
