/*
 * Resets Time.timeScale to 1 at start, then copies it into currentTimescale every frame, in edit
 * mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class cinematics_timescale : MonoBehaviour
{
    //CONTROLS
    public float currentTimescale;

    void Start()
    {
        Time.timeScale = 1;
    }

    void Update()
    {
        currentTimescale = Time.timeScale;
    }
}
