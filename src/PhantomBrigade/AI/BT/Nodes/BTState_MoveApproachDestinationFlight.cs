namespace PhantomBrigade.AI.BT.Nodes
{
    /// <summary>
    /// The flight approach sets its target and succeeds in one update, so it keeps no state between
    /// updates.
    /// </summary>
    public struct BTState_MoveApproachDestinationFlight : IBTNodeData
    {
    }
}
