
/// <summary>
/// The kind of shader an item visual is drawn with; exploded views take the last livery colours.
/// </summary>
public enum ShaderType
{
    Standard,
    Explosion
}
