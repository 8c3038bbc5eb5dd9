/// <summary>
/// View contract that is refreshed with whether developer mode is active.
/// </summary>
public interface IViewDeveloperMode
{
    void RefreshDeveloperMode(bool active);
}
