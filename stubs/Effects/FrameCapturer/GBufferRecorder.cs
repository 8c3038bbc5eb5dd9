// Stand-in for Frame Capturer's G-buffer recorder: a component the game only looks up; records nothing.
using UnityEngine;

namespace UTJ.FrameCapturer
{
    public class GBufferRecorder : MonoBehaviour { }
}
