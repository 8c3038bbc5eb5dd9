/*
 * Extends the controller template contract with three read-only axis properties for pedal input.
 */
namespace Rewired {
    /// <summary>
    /// Implementers must supply all three getters besides the IControllerTemplate members.
    /// </summary>
    public interface IFlightPedalsTemplate : IControllerTemplate {
        #region Properties

        // Rewired.IFlightPedalsTemplate
        IControllerTemplateAxis leftPedal { get; }
        // Rewired.IFlightPedalsTemplate
        IControllerTemplateAxis rightPedal { get; }
        // Rewired.IFlightPedalsTemplate
        IControllerTemplateAxis slide { get; }

        #endregion
    }
}
