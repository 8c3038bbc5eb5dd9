/*
 * Serializable record of one block configuration: its byte code and string form, its required
 * rotation and Z flip, and its custom transform options.
 */
using System;
using UnityEngine;

namespace Area{
    [Serializable]
    public class AreaConfigurationData{
        public byte configuration;
        public string configurationAsString = string.Empty;
        public int requiredRotation;
        public bool requiredFlippingZ;
        public bool customRotationPossible;
        public int customFlippingMode = -1;
    }
}
