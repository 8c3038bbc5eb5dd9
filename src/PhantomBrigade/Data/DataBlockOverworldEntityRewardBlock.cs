namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEntityRewardBlock
    {
    }
}
