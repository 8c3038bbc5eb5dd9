/*
 * Entitas component pairing a string key with an AssetLinker instance reference.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;


    [Overworld, Combat]
    public sealed class AssetLink : IComponent
    {
        public string key;
        public AssetLinker instance;
    }
