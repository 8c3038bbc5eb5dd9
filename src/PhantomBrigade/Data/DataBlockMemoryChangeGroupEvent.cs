/*
 * Groups float memory changes for an overworld event under a context, an actor key and a province
 * key. The changes list starts with one default entry, and visible starts true. parentEvent is not
 * written to YAML and is hidden in the inspector, so it stays null after loading until code
 * assigns it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockMemoryChangeGroupEvent
    {
        public MemoryChangeContextEvent context;
        public string actorKey;
        public string provinceKey;

        [YamlIgnore]
        [HideInInspector]
        public DataContainerOverworldEvent parentEvent;

        public bool visible = true;
        
        public List<DataBlockMemoryChangeFloat> changes = new List<DataBlockMemoryChangeFloat>()
        {
            new DataBlockMemoryChangeFloat()
        };
        
    }
}
