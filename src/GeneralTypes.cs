/*
 * Holds global enums and small value types shared across systems: UI and pose modes, unit areas,
 * task timing with three parameterless delegate signatures, an ECS string handle and one trail
 * point sample.
 */
using Unity.Entities;
using UnityEngine;

public enum MultiPositionTypeLabel
{
    Simple_Mode,
    Large_Mode,
    MultiPosition_Mode
}

public enum PilotAppearancePropertyType
{
    Text,
    Color,
    Slider
}

public enum PoseAnimationMode
{
    Snap,
    Lerp,
    Slerp
}

public enum SwitchAlignment
{
    Left,
    Right,
    Center
}

public enum UnitArea
{
    CorePrimary,
    LeftOptional,
    RightOptional,
    CoreSecondary
}

public struct StringHandle : IComponentData
{
    /// <summary>
    /// A uint keeps this component unmanaged; a string field here would make it a managed
    /// component.
    /// </summary>
    public uint Value;
}

public delegate void TaskComplete();
public delegate void TaskEvaluate();
public delegate bool TaskVerification();

public enum TaskTiming
{
    LateUpdate,
    Update,
    FixedUpdate
}

public struct TrailPoint
{
    public Vector3 position;
    public Vector3 velocity;
    public Vector3 perlinDirection;
    public Vector3 tangent;
    public Vector3 normal;
    public Color color;
    public float thickness;
    public float texcoord;
}
