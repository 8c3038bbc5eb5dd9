/// <summary>
/// View contract for refreshing its input hint display.
/// </summary>
public interface IViewInputHint
{
    void RefreshInputHint();
}
