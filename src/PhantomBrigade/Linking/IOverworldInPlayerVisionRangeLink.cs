/*
 * Callback taking whether the object is within player vision range.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldInPlayerVisionRangeLink
    {
        void OnInPlayerVisionRange(bool inSensorRange);
    }
}
