// Stand-in for the engine's social platform interfaces: there is no platform; the local user is not authenticated.
namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        string userName { get; }
        string id { get; }
    }
}
