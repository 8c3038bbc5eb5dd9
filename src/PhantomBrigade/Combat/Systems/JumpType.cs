namespace PhantomBrigade.Combat.Systems
{
    /// <summary>
    /// Jump types passed to the animator. The values follow Area.AreaNavLinkType, whose value the
    /// animation system forwards as the jump type; the scripted departure comes after them.
    /// </summary>
    public enum JumpType
    {
        None = Area.AreaNavLinkType.Horizontal,
        JumpUp = Area.AreaNavLinkType.JumpUp,
        JumpDown = Area.AreaNavLinkType.JumpDown,
        JumpOverDrop = Area.AreaNavLinkType.JumpOverDrop,
        JumpOverClimb = Area.AreaNavLinkType.JumpOverClimb,
        Diagonal = Area.AreaNavLinkType.Diagonal,
        NavScriptedDeparture
    }
}
