using UnityEngine;
using System;
using PhantomBrigade.Overworld.Systems;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Value kinds a setting can take: on/off, slider or free string.
    /// </summary>
    public enum SettingMode
    {
        Bool,
        Slider,
        String
    }
}
