/*
 * Holds an alias, a priority and optional loaders that build a level data channel from disk or
 * scene content.
 */
using System;
using PhantomBrigade.Data;

namespace Area
{
    public class LevelContentChannelInfo
    {
        public string alias;

        public int priority = 0;

        public Func<DataBlockAreaContent, string, ILevelDataChannel> loadFromDisk;

        public Func<DataBlockAreaContent, ILevelDataChannel> loadFromScene;
    }
}
