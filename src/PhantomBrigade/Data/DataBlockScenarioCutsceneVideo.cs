/*
 * Names a cutscene video asset by key for scenario data.
 */
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Overworld.Systems;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioCutsceneVideo 
    {
        public string key;
    }
}
