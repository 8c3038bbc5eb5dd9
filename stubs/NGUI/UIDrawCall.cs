// Stand-in for NGUI's UIDrawCall: only the clipping kinds a panel can be set to; no draw calls are made.
public class UIDrawCall : UnityEngine.MonoBehaviour
{
    public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }
}
