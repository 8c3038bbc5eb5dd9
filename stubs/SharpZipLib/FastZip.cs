// Stand-in for the engine's bundled copy of SharpZipLib: hands on to the served SharpZipLib package.
namespace Unity.SharpZipLib.Zip
{
    public class FastZip : ICSharpCode.SharpZipLib.Zip.FastZip
    {
    }
}
