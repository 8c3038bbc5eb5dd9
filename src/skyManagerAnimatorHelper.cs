/*
 * Writes hour into sky.Cycle.Hour every frame, in edit mode too.
 */
using UnityEngine;

[ExecuteInEditMode]
public class skyManagerAnimatorHelper : MonoBehaviour
{
    //CONTROLS 
    public float hour;
    public TOD_Sky sky;


    void Start()
    {

    }
    void Update()
    {
        sky.Cycle.Hour = hour;
    }
}
