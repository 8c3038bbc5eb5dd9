
/// <summary>
/// The places on a unit that take their own livery and damage values; each has one slot in the
/// unit shader's location arrays.
/// </summary>
public enum UnitCustomizationLocation
{
    Core,
    Secondary,
    Back,
    EquipmentLeft,
    EquipmentRight
}
