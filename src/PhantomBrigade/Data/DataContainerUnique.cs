/*
 * Serializable base class with two empty virtual hooks, named for the steps before serialization
 * and after deserialization, for subclasses to override.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerUnique
    {
        public virtual void OnBeforeSerialization()
        {

        }

        public virtual void OnAfterDeserialization()
        {

        }
    }
}
