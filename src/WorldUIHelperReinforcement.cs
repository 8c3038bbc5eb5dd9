/*
 * Polyline and cone forming one reinforcement arrow; WorldUIOverworld positions and stretches
 * both.
 */
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;

public class WorldUIHelperReinforcement : MonoBehaviour
{
	public Polyline polyline;
	public Cone cone;
}
