/*
 * Names a cutscene by key for scenario data.
 */
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Overworld.Systems;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioCutscene 
    {
        public string key;
    }
}
