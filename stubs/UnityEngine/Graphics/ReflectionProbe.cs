// Stand-in for the engine's reflection probe: counts the renders asked of it; renders nothing.
namespace UnityEngine
{
    public class ReflectionProbe : Behaviour
    {
        public int renderCount;

        public int RenderProbe()
        {
            return ++renderCount;
        }
    }
}
