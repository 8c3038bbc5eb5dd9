// Stand-in for UnityEngine.AI: there is no baked navigation mesh here, so nothing can be found on one.
namespace UnityEngine.AI
{
    public static class NavMesh { }
}
