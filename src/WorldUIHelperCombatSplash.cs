/*
 * Pairs a disc shape with a custom light for one combat splash marker.
 */
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;

public class WorldUIHelperCombatSplash : MonoBehaviour
{
	public Disc disc;
	public UL_FastLightCustom light;
}
