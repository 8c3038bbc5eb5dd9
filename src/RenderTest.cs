/*
 * Logs each OnWillRenderObject callback when log is set, also in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RenderTest : MonoBehaviour
{
    public bool log;
    
    private void OnWillRenderObject()
    {
        if (log)
        {
            Debug.Log("OnWillRenderObject");
        }
        
    }
}
