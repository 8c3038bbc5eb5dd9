/*
 * An empty component, marked to run in edit mode, that defines no members.
 */
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;

[ExecuteInEditMode]
public class CinematicsTool_TimeShotBar : MonoBehaviour{

}
