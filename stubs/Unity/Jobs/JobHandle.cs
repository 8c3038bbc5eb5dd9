// Stand-in for Unity.Jobs: the files only name the namespace; the job handle is declared so it exists.
namespace Unity.Jobs
{
    public struct JobHandle { }
}
