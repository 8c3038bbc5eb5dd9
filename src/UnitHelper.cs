using System;
using System.Collections.Generic;

/// <summary>
/// Maps unit sockets to the customization locations the unit shader knows, and locations to
/// their slots in its arrays.
/// </summary>
public static class UnitHelper
{
    /// <summary>
    /// One slot per customization location.
    /// </summary>
    public static readonly int locationShaderArraySize = Enum.GetValues(typeof(UnitCustomizationLocation)).Length;

    /// <summary>
    /// A location a socket drives, and how strongly the socket's damage shows there.
    /// </summary>
    public class SocketLocationLink
    {
        public UnitCustomizationLocation location;
        public float damageVisualWeight = 1f;
    }

    private static readonly Dictionary<string, List<SocketLocationLink>> socketLocationLinks = new Dictionary<string, List<SocketLocationLink>>
    {
        { "core", new List<SocketLocationLink> { new SocketLocationLink { location = UnitCustomizationLocation.Core } } },
        { "secondary", new List<SocketLocationLink> { new SocketLocationLink { location = UnitCustomizationLocation.Secondary } } },
        { "back", new List<SocketLocationLink> { new SocketLocationLink { location = UnitCustomizationLocation.Back } } },
        { "equipment_left", new List<SocketLocationLink> { new SocketLocationLink { location = UnitCustomizationLocation.EquipmentLeft } } },
        { "equipment_right", new List<SocketLocationLink> { new SocketLocationLink { location = UnitCustomizationLocation.EquipmentRight } } }
    };

    /// <summary>
    /// Null for a socket that drives no location.
    /// </summary>
    public static List<SocketLocationLink> GetSocketLocationLinks(string socket)
    {
        if (string.IsNullOrEmpty(socket))
            return null;
        return socketLocationLinks.TryGetValue(socket, out var links) ? links : null;
    }

    public static int GetLocationIndexInArray(UnitCustomizationLocation location)
    {
        return (int)location;
    }
}
