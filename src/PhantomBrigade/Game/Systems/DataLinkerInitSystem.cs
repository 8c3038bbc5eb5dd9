/*
 * Loads the UI, rendering, area, camera, simulation and animation settings, the tileset database
 * and the multi-entry unit, part, action, resource, equipment and combat area containers. It then
 * runs the setup of the action, scenario, production and base-ability helpers. The calls run in
 * this fixed order, and every helper setup comes after all the loads.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.Game.Systems
{
    public class DataLinkerInitSystem : IInitializeSystem
    {
        /// <summary>
        /// Receives the contexts but stores nothing; Initialize uses only static loaders.
        /// </summary>
        public DataLinkerInitSystem(Contexts contexts)
        {

        }

        public void Initialize()
        {
            #region Data linkers

            DataLinker<DataContainerUI>.LoadData();
            DataLinker<DataContainerRendering>.LoadData();
            DataLinker<DataContainerSettingsArea>.LoadData();
            Area.AreaTilesetHelper.LoadDatabase();
            DataLinker<DataContainerSettingsCamera>.LoadData();
            DataLinker<DataContainerSettingsSimulation>.LoadData();
            DataLinker<DataContainerSettingsAnimation>.LoadData();
            DataMultiLinker<DataContainerSubsystem>.LoadData();
            DataMultiLinker<DataContainerPartPreset>.LoadData();
            DataMultiLinker<DataContainerUnitHitTable>.LoadData();
            DataMultiLinker<DataContainerUnitBlueprint>.LoadData();
            DataMultiLinker<DataContainerUnitPreset>.LoadData();
            DataMultiLinker<DataContainerAction>.LoadData();
            DataMultiLinker<DataContainerResource>.LoadData();
            DataMultiLinker<DataContainerEquipmentLight>.LoadData();
            DataMultiLinker<DataContainerCombatArea>.LoadDataChecked();

            #endregion

            // From here on, helper setups run only after every container above has finished
            // loading.
            DataHelperAction.Setup();
            ScenarioFunctionUtility.Setup();
            ScenarioStateFunctionUtility.Setup();
            OverworldProductionUtility.LoadDefaultEvents();
            BaseAbilityUtility.Setup();
        }
    }
}
