using System.Collections.Generic;
using UnityEngine.Video;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A cutscene video and the subtitles shown over it.
    /// </summary>
    public class DataContainerCutsceneVideo : DataContainer
    {
        public VideoClip clip;
        public List<DataBlockCutsceneSubtitle> subtitles;
    }
}
