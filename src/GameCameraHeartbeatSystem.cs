using Entitas;
/// <summary>
/// Forwards each Entitas execute phase to static camera and cursor updates.
/// </summary>
public class GameCameraHeartbeatSystem : IExecuteSystem, ISystem, ILateExecuteSystem
{
    public void Execute()
    {
        GameCameraSystem.OnUpdate();
        GameCursorSystem.OnUpdate();
    }

    public void LateExecute()
    {
        // Camera runs before cursor in both phases.
        GameCameraSystem.OnLateUpdate();
        GameCursorSystem.OnLateUpdate();
    }
}
