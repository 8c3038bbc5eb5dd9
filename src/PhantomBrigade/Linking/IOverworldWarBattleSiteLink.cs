/*
 * Callback taking whether it is a war battle site, plus float progress.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldWarBattleSiteLink
    {
        void OnWarBattleSiteChange(bool isWarBattleSite, float progress);
    }
}
