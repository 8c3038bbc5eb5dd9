/*
 * Declares an inspector entry that chooses a visual key from a dropdown filled by
 * ItemHelper.GetAllVisuals, with an enabled flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QFSW.QC;
using PhantomBrigade.Data;
using Sirenix.OdinInspector;
using Cinemachine;
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade;
using UnityEngine.Video;

[ExecuteInEditMode]
public class StandaloneVisualHelper : MonoBehaviour
{
    [Serializable]
    public class VisualDescription
    {
        [ValueDropdown("GetVisualKeys", IsUniqueList = true, DropdownWidth = 300)]
        public string key;
        public bool enabled = true;

        /// <summary>
        /// Returns the keys of every visual, or null when the collection is null or empty.
        /// </summary>
        static IEnumerable<string> GetVisualKeys()
        {
            var resultAll = ItemHelper.GetAllVisuals();
            if (resultAll == null || resultAll.Count <= 0)
                return null;

            return resultAll.Keys;
        }
    }

    private Coroutine coroutine = null;
}
