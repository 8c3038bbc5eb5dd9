/// <summary>
/// Three 3D positioning modes, numbered zero to two, covering emitter or listener automation.
/// </summary>
public enum Ak3DPositionType
{
    AK_3DPositionType_Emitter = 0,
    AK_3DPositionType_EmitterWithAutomation = 1,
    AK_3DPositionType_ListenerWithAutomation = 2,
}
