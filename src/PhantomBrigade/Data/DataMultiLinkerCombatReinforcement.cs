/*
 * Edit-mode linker over DataContainerCombatReinforcement with no members of its own.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]

    public class DataMultiLinkerCombatReinforcement : DataMultiLinker <DataContainerCombatReinforcement>
    {

    }
}
