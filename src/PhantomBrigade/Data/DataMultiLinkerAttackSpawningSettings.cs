/*
 * Serializable edit-mode linker over DataBlockAttackSquad, adding no members of its own.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    [ExecuteInEditMode]

    public class DataMultiLinkerAttackSpawningSettings : DataMultiLinker <DataBlockAttackSquad>
    {

    }
}
