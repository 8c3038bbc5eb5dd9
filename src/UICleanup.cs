/*
 * Walks this object's hierarchy from a context-menu entry and logs how many transforms it changed.
 * Every transform whose local z lies strictly between -1082 and -1080 has its z reset to 0.
 */
using UnityEngine;

public class UICleanup : MonoBehaviour
{
    private int count;

    [ContextMenu("Clean incorrect offsets")]
    private void ClearIncorrectOffsets()
    {
        count = 0;
        ClearIncorrectOffsetsRecursive(this.transform);
        Debug.Log("UICleanup | ClearIncorrectOffsets | Fixed " + count + " transforms");
    }


    private void ClearIncorrectOffsetsRecursive(Transform parent)
    {

        // Children are processed before their parent.
        for (int i = 0; i< parent.childCount; i++)
        {
            ClearIncorrectOffsetsRecursive(parent.GetChild(i));
        }

        if (parent.transform.localPosition.z < -1080 && parent.transform.localPosition.z > -1082)
        {
            parent.transform.localPosition = new Vector3(parent.transform.localPosition.x, parent.transform.localPosition.y, 0);
            count++;
        }
            
    }
}
