/*
 * Serializable settings that pair a hoverable with whether it blocks clicks, the sensor, or both.
 */
using System;

[Serializable]
public class CIObstruction
{
    public CIHoverable hoverable;
    public bool obstructClicks;
    public bool obstructSensor;
}
