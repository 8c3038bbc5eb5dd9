/*
 * A plain pair of points, origin and destination, built either from two points or by copying
 * another line.
 */
using UnityEngine;

public struct BoundingLine {
    public Vector3 origin;
    public Vector3 destination;

    public BoundingLine(BoundingLine source)
    {
        this.origin = source.origin;
        this.destination = source.destination;
    }

    public BoundingLine(Vector3 origin, Vector3 destination)
    {
        this.origin = origin;
        this.destination = destination;
    }
}
