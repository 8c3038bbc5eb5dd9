/*
 * Renames every descendant below a target transform, depth first, to the first non-empty piece of
 * its name when split by the separator strings; the target itself keeps its name.
 */
using UnityEngine;

public class NameCleaner : MonoBehaviour 
{
    public Transform target;

    public string[] splitStrings;
    
    Transform current;
    string cleanedName;

    [ContextMenu("Clean Names")]
    public void Clean()
    {
        if (target == null)
        {
            target = transform;
        }
        
        RecursivelyCleanName(target);
    }

    public void RecursivelyCleanName(Transform parent)
    {
        for (int i = 0; i < parent.childCount; i++)
        {
            current = parent.GetChild(i);
            
            string[] splitString = current.name.Split(splitStrings, System.StringSplitOptions.RemoveEmptyEntries);
            // With separator "_", both "Rock_01" and "_Rock" become "Rock".
            cleanedName = splitString[0];
            
            current.name = cleanedName;
            
            RecursivelyCleanName(current);
        }
    }
}
