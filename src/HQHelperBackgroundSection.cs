/*
 * Holds a reference to one foreground object for a background section.
 */
using UnityEngine;

public class HQHelperBackgroundSection : MonoBehaviour
{
    public GameObject foreground;
}
