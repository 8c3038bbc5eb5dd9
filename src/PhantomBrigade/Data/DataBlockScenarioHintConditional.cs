namespace PhantomBrigade.Data
{
    public class DataBlockScenarioHintConditional
    {
    }
}
