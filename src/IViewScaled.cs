/// <summary>
/// View contract that rescales itself against a given UIRoot.
/// </summary>
public interface IViewScaled
{
    void RefreshScaling(UIRoot root);
}
