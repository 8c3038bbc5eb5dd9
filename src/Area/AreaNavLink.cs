namespace Area
{
    /// <summary>
    /// One navigation link out of a node: how the move is made and the index of the node it leads to.
    /// </summary>
    [System.Serializable]
    public class AreaNavLink
    {
        public AreaNavLinkType type;
        public int destinationIndex;

        public AreaNavLink()
        {
        }

        public AreaNavLink(AreaNavLinkType type, int destinationIndex)
        {
            this.type = type;
            this.destinationIndex = destinationIndex;
        }
    }
}
