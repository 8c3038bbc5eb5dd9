/*
 * Empty component marked to run in edit mode, with no behaviour.
 */
using UnityEngine;

[ExecuteInEditMode]
public class PB_TestParticles : MonoBehaviour
{
}
