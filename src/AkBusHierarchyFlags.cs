/// <summary>
/// Bus hierarchy flags; IsMaster sits at bit seven, value 128, well apart from Primary and
/// Secondary.
/// </summary>
public enum AkBusHierarchyFlags
{
    AkBusHierarchy_Primary = 1,
    AkBusHierarchy_Secondary = 2,
    AkBusHierarchy_IsMaster = 1 << 7
}
