namespace PhantomBrigade.Data
{
    /// <summary>
    /// How an overworld entity moves.
    /// </summary>
    public class DataBlockOverworldEntityMovement
    {
        public float speed;
        public bool rotateToFacing = true;
    }
}
