namespace PhantomBrigade.Data
{
    /// <summary>
    /// A hint a scenario step shows; its text is read from the scenario's embedded text.
    /// </summary>
    public class DataBlockScenarioHintConditional
    {
        public DataBlockViewTutorialHint data;
    }
}
