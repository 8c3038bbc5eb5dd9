namespace PhantomBrigade.Data
{
    /// <summary>
    /// The preview of a livery chosen in the data: the key shown and the livery it resolves to,
    /// refreshed whenever the key is edited.
    /// </summary>
    public class EquipmentLiveryPreview
    {
        public string key;
        public DataContainerEquipmentLivery livery;

        public void Refresh(string liveryKey)
        {
            key = liveryKey;
            livery = !string.IsNullOrEmpty(liveryKey) ? DataMultiLinker<DataContainerEquipmentLivery>.GetEntry(liveryKey, false) : null;
        }
    }
}
