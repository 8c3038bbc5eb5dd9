/*
 * Plain settings for debug drawing of targeting, projectiles, guidance and beams, with no logic of
 * its own. Six toggles pick what is drawn, four numbers set durations and line sizes, and Unity
 * RGBA colours in the 0–1 range, all fully opaque, set how each element is tinted.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Toggles, colours and durations of the debug drawing of targeting, projectiles, guidance
    /// and beams.
    /// </summary>
    public class DataBlockDebugDrawing
    {
        public bool showTargetingAim;
        public bool showTargetingScatter;
        public bool showTargetingInterpolation;
        public bool showProjectileCollisions;
        public bool showGuidanceData;
        public bool showBeamReflections;

        /// <summary>
        /// timePersistent and both line sizes default to 1; guidanceDelay has no initializer and
        /// starts at 0.
        /// </summary>
        public float timePersistent = 1f;
        public float guidanceDelay;
        public float lineLengthTargetPoint = 1f;
        public float lineSizeProjectile = 1f;

        /// <summary>
        /// The default red, green and blue each mix in 0.25 of the other channels, against a
        /// mid-grey background.
        /// </summary>
        public Color colorDefaultBackground = new Color (0.5f, 0.5f, 0.5f, 1f);
        public Color colorDefaultRed = new Color (1f, 0.25f, 0.25f, 1f);
        public Color colorDefaultGreen = new Color (0.25f, 1f, 0.25f, 1f);
        public Color colorDefaultBlue = new Color (0.25f, 0.5f, 1f, 1f);

        public Color colorProjFiring = new Color (1f, 1f, 1f, 1f);
        /// <summary>
        /// Friendly and enemy projectiles start with the same values as colorDefaultBlue and
        /// colorDefaultRed, but Color is a struct, so changing one field leaves the other
        /// unchanged.
        /// </summary>
        public Color colorProjProjectileFriendly = new Color (0.25f, 0.5f, 1f, 1f);
        public Color colorProjProjectileEnemy = new Color (1f, 0.25f, 0.25f, 1f);
        public Color colorProjectileCollision = new Color (1f, 0.5f, 0f, 1f);

        /// <summary>
        /// The guidance input colours reuse the same defaults: yaw red, pitch green, throttle blue,
        /// velocity compensation yellow, and fuse proximity the orange of colorProjectileCollision.
        /// </summary>
        public Color colorInputYaw = new Color (1f, 0.25f, 0.25f, 1f);
        public Color colorInputPitch = new Color (0.25f, 1f, 0.25f, 1f);
        public Color colorInputThrottle = new Color (0.25f, 0.5f, 1f, 1f);
        public Color colorInputVelocityComp = new Color (1f, 1f, 0.25f, 1f);
        public Color colorInputFuseProximity = new Color (1f, 0.5f, 0f, 1f);
    }
}
