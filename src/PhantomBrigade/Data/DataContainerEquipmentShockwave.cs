using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A melee shockwave: a chain of points that spread from the attack path, with hitboxes built
    /// between consecutive points. Velocities add to each point's own and are damped over time.
    /// </summary>
    public class DataContainerEquipmentShockwave : DataContainer
    {
        public string visualPresetKey;

        public List<DataBlockShockwavePoint> points = new List<DataBlockShockwavePoint> ();

        public float velocityForward;
        public float velocityRadial;
        public float dampingForward = 1f;
        public float dampingRadial = 1f;

        public bool extendRight;
        public float hitboxDepth = 1f;
        public float hitboxRounding = 1f;
        public float hitboxCollisionScale = 1f;
        public float hitboxScaleTime;
        public float hitboxFadeoutTime;
    }
}
