/*
 * Gives overworld AI a typed value looked up by string key, optionally for an OverworldEntity; out
 * T makes the interface covariant.
 */
using UnityEngine;
using UnityEngine.Assertions;
using PhantomBrigade.AIOverworld.BT;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.AIOverworld.BT.Nodes
{
    public interface IVariableSource<out T> : IVariableSource
    {
        T GetValue(string key, OverworldEntity entity = null);
    }
}
