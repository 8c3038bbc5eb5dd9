/*
 * Pairs getting a linked overworld entity with an OnLink callback that supplies one.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldEntityLink
    {
        OverworldEntity GetLinkedOverworldEntity();
        void OnLink(OverworldEntity entity);
    }
}
