namespace PhantomBrigade.Data
{
    /// <summary>
    /// The units an overworld entity carries into combat.
    /// </summary>
    public class DataBlockOverworldEntityUnits
    {
    }
}
