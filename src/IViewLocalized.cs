/// <summary>
/// View contract for refreshing its localized content.
/// </summary>
public interface IViewLocalized
{
    void RefreshLocalization();
}
