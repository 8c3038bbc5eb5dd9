using PhantomBrigade;

namespace PhantomBrigade.Game
{
    /// <summary>
    /// A sound an interface element plays. eventName is resolved into eventRegisteredKey, the key
    /// actually played, the first time it plays; clearing eventRegistered makes a changed name
    /// resolve again, and setting eventRegisteredKey directly plays that key instead.
    /// </summary>
    [System.Serializable]
    public class DataBlockAudioEvent
    {
        public bool enabled = true;
        public string eventName;

        [System.NonSerialized]
        public bool eventRegistered;

        [System.NonSerialized]
        public string eventRegisteredKey;

        public void Play ()
        {
            if (!enabled)
                return;

            if (!eventRegistered)
            {
                eventRegisteredKey = eventName;
                eventRegistered = true;
            }

            if (!string.IsNullOrEmpty (eventRegisteredKey))
                AudioUtility.CreateAudioEvent (eventRegisteredKey);
        }
    }
}
