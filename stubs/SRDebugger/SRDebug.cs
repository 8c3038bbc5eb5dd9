// Stand-in for the SRDebugger in-game debug panel: holds the service once one is set; nothing is drawn.
namespace SRDebugger
{
    public enum DefaultTabs
    {
        Console
    }

    public interface IDebugService
    {
        void ShowDebugPanel(DefaultTabs tab, bool requireEntryCode);
    }
}

public static class SRDebug
{
    /// <summary>Null until a debug service is set up; the headless player sets none.</summary>
    public static SRDebugger.IDebugService Instance { get; set; }
}
