namespace PhantomBrigade.MainMenu.Systems
{
    /// <summary>
    /// The systems of the main menu state. The menu is driven by its views and by the systems of
    /// the states that stay active under it ("game" and "gameLate"); its own system starts the
    /// start screens.
    /// </summary>
    public sealed class MainMenuSystems : Feature
    {
        public MainMenuSystems(Contexts contexts)
        {
            Add(new MainMenuSplashSystem());
        }
    }
}
