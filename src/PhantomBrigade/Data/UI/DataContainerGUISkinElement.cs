/*
 * Serializable UI data blocks: a sprite name, and a markup colour that caches its lowercase 24-bit
 * hex form.
 */
using System;

using UnityEngine;
using Sirenix.OdinInspector;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data.UI
{
    [Serializable]
    public class DataBlockSpriteName
    {
        public string name;
    }

    [Serializable]
    public class DataBlockMarkupColor
    {
        public Color color;
        private string _hex; // optimization to avoid calculating this every time

        [YamlIgnore]
        public string hex
        {
            get
            {
                if (_hex == null)
                {
                    // The hex string is cached on first read, so changing color afterwards leaves
                    // the earlier string in place.
                    _hex = NGUIText.EncodeColor24(color).ToLower();
                }
                return _hex;
            }
        }
    }
}
