/*
 * Edit-mode linker over DataContainerCombatStrike with no members of its own.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerCombatStrike : DataMultiLinker <DataContainerCombatStrike>
    {

    }
}
