// Stand-in for the Wwise integration's object references and the AK.Wwise base types that src/AK/Wwise builds on.
using UnityEngine;

public enum WwiseObjectType
{
    AcousticTexture,
    AuxBus,
    Event,
    GameParameter,
    State,
    StateGroup,
    Switch,
    SwitchGroup,
    Trigger,
}

/// <summary>
/// This is a plain class whose Id is set directly. In the integration, a reference is a
/// ScriptableObject asset that also keeps the object's name and GUID.
/// </summary>
public class WwiseObjectReference
{
    public uint Id;
}

public class WwiseGroupValueObjectReference : WwiseObjectReference
{
    public WwiseObjectReference GroupObjectReference;
}

public class WwiseAcousticTextureReference : WwiseObjectReference { }
public class WwiseAuxBusReference : WwiseObjectReference { }
public class WwiseEventReference : WwiseObjectReference { }
public class WwiseRtpcReference : WwiseObjectReference { }
public class WwiseTriggerReference : WwiseObjectReference { }
public class WwiseStateReference : WwiseGroupValueObjectReference { }
public class WwiseSwitchReference : WwiseGroupValueObjectReference { }

namespace AK.Wwise
{
    [System.Serializable]
    public abstract class BaseType
    {
        public abstract WwiseObjectReference ObjectReference { get; set; }

        public abstract WwiseObjectType WwiseObjectType { get; }

        public uint Id => ObjectReference != null ? ObjectReference.Id : 0u;

        public virtual bool IsValid() => ObjectReference != null;

        protected void Verify(AKRESULT result)
        {
            if (result != AKRESULT.AK_Success)
                Debug.LogWarning("Wwise call on " + GetType().Name + " returned " + result);
        }
    }

    [System.Serializable]
    public abstract class BaseGroupType : BaseType
    {
        public abstract WwiseObjectType WwiseObjectGroupType { get; }

        public uint GroupId
        {
            get
            {
                var group = (ObjectReference as WwiseGroupValueObjectReference)?.GroupObjectReference;
                return group != null ? group.Id : 0u;
            }
        }

        public override bool IsValid() => base.IsValid() && (ObjectReference as WwiseGroupValueObjectReference)?.GroupObjectReference != null;
    }

    [System.Serializable]
    public class Event : BaseType
    {
        public WwiseEventReference WwiseObjectReference;

        public override WwiseObjectReference ObjectReference
        {
            get => WwiseObjectReference;
            set => WwiseObjectReference = value as WwiseEventReference;
        }

        public override WwiseObjectType WwiseObjectType => WwiseObjectType.Event;

        public uint Post(GameObject gameObject, uint flags, AkCallbackManager.EventCallback callback, object cookie = null)
        {
            if (!IsValid())
                return AkSoundEngine.AK_INVALID_PLAYING_ID;
            return AkSoundEngine.PostEvent(Id, gameObject, flags, callback, cookie);
        }
    }
}
