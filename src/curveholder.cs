using UnityEngine;

/// <summary>
/// Only stores curves set in the Inspector. Start and Update do nothing.
/// </summary>
public class curveholder : MonoBehaviour
{
    public string tester;
    public AnimationCurve dashVariableSpeedCurve;
    public AnimationCurve meleeVariableSpeedCurve;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
