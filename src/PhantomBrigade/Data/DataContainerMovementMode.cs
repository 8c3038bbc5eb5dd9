namespace PhantomBrigade.Data
{
    /// <summary>
    /// A movement mode of the mobile base: the base stats it reads for speed, vision and energy,
    /// the ability whose interface it borrows, and whether it halts base actions.
    /// </summary>
    public class DataContainerMovementMode : DataContainer
    {
        public bool haltBaseActions;

        public string statMovementSpeed;
        public string statVisionOwn;
        public string statVisionEnemy;
        public string statEnergyChangeMoving;
        public string statEnergyChangeStationary;

        public string uiFromAbility;
    }
}
