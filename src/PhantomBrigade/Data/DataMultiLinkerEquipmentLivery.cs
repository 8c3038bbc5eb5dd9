/*
 * Loads equipment liveries and keeps a list of those not marked hidden. The list is refilled by
 * OnAfterDeserialization, which the constructor registers. A nested struct pairs a resource key
 * with a multiplier.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerEquipmentLivery : DataMultiLinker<DataContainerEquipmentLivery>
    {
        public struct ResourceConversionPath
        {
            public string resourceKey;
            public float multiplier;
        }

        /// <summary>

        /// Reading the collections this linker derives loads the library first, which fills them.

        /// </summary>

        static DataMultiLinkerEquipmentLivery()

        {

            LoadDataChecked();

        }


        public DataMultiLinkerEquipmentLivery ()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (dataType, OnAfterDeserialization);
        }

        /// <summary>
        /// Holds the non-hidden liveries in the base dictionary's enumeration order; unlike the
        /// other derived lists in this document, it is not sorted.
        /// </summary>
        public static List<DataContainerEquipmentLivery> dataSorted = new List<DataContainerEquipmentLivery> ();

        public static void OnAfterDeserialization ()
        {
            // Cleared first so a reload does not list a livery twice.
            dataSorted.Clear ();

            foreach (KeyValuePair<string, DataContainerEquipmentLivery> pair in DataMultiLinker<DataContainerEquipmentLivery>.data)
            {
                DataContainerEquipmentLivery livery = pair.Value;
                // Hidden liveries stay in the base data but are left out of this list.
                if (livery.hidden)
                    continue;

                dataSorted.Add (livery);
            }
        }
    }
}
