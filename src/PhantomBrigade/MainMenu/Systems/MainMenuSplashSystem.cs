using Entitas;

namespace PhantomBrigade.MainMenu.Systems
{
    /// <summary>
    /// Starts the start screens when the game reaches the main menu: the splash screen's pages, which hand on to
    /// the main menu or the first-run screen when they end.
    /// </summary>
    public sealed class MainMenuSplashSystem : IInitializeSystem
    {
        public void Initialize()
        {
            if (CIViewSplashScreen.ins != null)
                CIViewSplashScreen.ins.TryEntry();
        }
    }
}
