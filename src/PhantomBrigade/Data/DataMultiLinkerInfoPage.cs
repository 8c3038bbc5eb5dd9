/*
 * Declares a linker for info page containers, which the credits import reads; it adds nothing to
 * the base.
 */
using PhantomBrigade.Data;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerInfoPage : DataMultiLinker<DataContainerInfoPage>
    {
    }
}
