/*
 * Pairs a polyline with a rectangle for one state location line marker, as serialized fields.
 */
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;

public class WorldUIHelperStateLocationLine : MonoBehaviour
{
	public Polyline line;
	public Rectangle rectangle;
}
