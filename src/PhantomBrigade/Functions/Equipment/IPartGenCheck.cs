/*
 * Type-hinted check deciding whether a part preset, its string-keyed hardpoint layout and a rating
 * pass.
 */
using System.Collections.Generic;
using Content.Code.Utility;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions.Equipment
{
    [TypeHinted]
    public interface IPartGenCheck
    {
        bool IsPassed(DataContainerPartPreset preset, Dictionary<string, GeneratedHardpoint> layout, int rating);
    }
}
