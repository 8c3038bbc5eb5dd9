/*
 * Type-hinted function run with an overworld action entity as its source, with its InterfaceInfo
 * attribute describing that signature.
 */
using Content.Code.Utility;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    [TypeHinted]
    [InterfaceInfo("Used to execute arbitrary logic involving an overworld action. Signature `void Run (OverworldActionEntity source)`")]
    public interface IOverworldActionFunction
    {
        void Run(OverworldActionEntity source);
    }
}
