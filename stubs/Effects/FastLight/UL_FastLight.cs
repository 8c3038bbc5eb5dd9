// Stand-in for the UPGEN Lighting fast point light: keeps its colour, intensity and range; lights nothing.
using UnityEngine;

public class UL_FastLight : MonoBehaviour
{
    public Color color = Color.white;
    public float intensity = 1f;
    public float range = 10f;
}
