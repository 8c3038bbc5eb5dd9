// Stand-in for UnityEngine.Jobs: the files only name the namespace; the transform access array is declared so it exists.
namespace UnityEngine.Jobs
{
    public struct TransformAccessArray { }
}
