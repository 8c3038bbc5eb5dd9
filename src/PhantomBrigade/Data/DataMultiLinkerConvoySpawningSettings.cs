/*
 * Declares a serializable linker for overworld convoy blocks that adds nothing to the generic base
 * linker.
 */
using PhantomBrigade.Data;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [Serializable]
    [ExecuteInEditMode]
    public class DataMultiLinkerConvoySpawningSettings : DataMultiLinker<DataBlockOverworldConvoy>
    {
    }
}
