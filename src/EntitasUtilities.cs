/*
 * Adds a given feature to the systems of feature type T inside the controller's "game" state. It
 * does nothing when that state or those systems are absent.
 */
using Entitas;
using PhantomBrigade;

    public static class EntitasUtilities
    {
    public static void InsertSystemInFeature<T>(Feature yourSystem) where T : Feature
    {
        GameController.GameControllerState state;

        if(GameController.GetInstance().m_stateDict.TryGetValue("game", out state))
        {
            Systems systems = state.GetSystems<T>();
            if(systems != null)
            {
                systems.Add(yourSystem);
            }
        }
    }
}
