/// <summary>
/// Preparation actions: load, unload, or load and decode, numbered zero to two.
/// </summary>
public enum AkPreparationType
{
    Preparation_Load = 0,
    Preparation_Unload = 1,
    Preparation_LoadAndDecode = 2,
}
