using UnityEngine;

/// <summary>
/// Keeps the colliders of UI elements in step with their transforms: a UI element that moved asks
/// for a sync so that hover and click queries see it where it is drawn. Many requests in one frame
/// sync once.
/// </summary>
public static class UIPhysicsService
{
    private static int frameLastSynced = -1;

    public static void RequestSync()
    {
        int frame = Time.frameCount;
        if (frame == frameLastSynced)
            return;

        frameLastSynced = frame;
        Physics.SyncTransforms();
    }
}
