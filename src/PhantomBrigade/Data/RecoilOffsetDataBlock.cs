namespace PhantomBrigade.Data
{
    /// <summary>
    /// How far an equipment piece kicks back along its firing axis; the animation uses it as the
    /// weight of each shot's recoil.
    /// </summary>
    public class RecoilOffsetDataBlock
    {
        public float recoilOffsetPosZ;
    }
}
