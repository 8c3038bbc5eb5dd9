/*
 * Type-hinted part generation step run on a preset, string-keyed hardpoint layout and rating, with
 * a log flag and an integer priority.
 */
using System.Collections.Generic;
using Content.Code.Utility;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions.Equipment
{
    [TypeHinted]
    public interface IPartGenStep
    {
        void Run(DataContainerPartPreset preset, Dictionary<string, GeneratedHardpoint> layout, int rating, bool log);
        int GetPriority();
    }
}
