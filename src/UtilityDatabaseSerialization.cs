/*
 * Declares an empty MonoBehaviour component; adding it to a GameObject adds no behavior.
 */
using JetBrains.Annotations;
using UnityEngine;
    
public class UtilityDatabaseSerialization : MonoBehaviour
{
}
