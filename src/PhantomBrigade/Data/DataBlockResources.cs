
/*
 * Declares typed resource references for strike linker assets and animation clips, built on the
 * generic reference base.
 */
namespace PhantomBrigade.Data
{
    public class DataBlockResourceStrikeLinker : DataBlockResourceReference<AssetLinkerCombatStrike>
    { }
    
    public class DataBlockResourceAnimationClip : DataBlockResourceReference<UnityEngine.AnimationClip>
    { }
}
