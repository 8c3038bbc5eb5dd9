/*
 * Links a unique data container whose only fields are two nullable Vector3 values, so an unset
 * vector stays distinct from a zero one.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System;

namespace PhantomBrigade.Data.UI
{
    [ExecuteInEditMode]
    public class DataLinkerYamlTesting : DataLinker<DataContainerYamlTesting> { }

    public class DataContainerYamlTesting : DataContainerUnique
    {
        public Nullable<Vector3> nullableVector;

        public Nullable<Vector3> nullableTest2;
    }
}
