/// <summary>
/// The animator state reported for audio through the audioAnimStateIndex parameter. The states and
/// their numbers are set in the animator controllers (engine assets, not part of the scripts), so a
/// value carries the number the animator reports; its name keys the audio settings.
/// </summary>
public enum audioAnimState
{
}
