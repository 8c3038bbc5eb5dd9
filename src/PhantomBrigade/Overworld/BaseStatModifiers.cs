/*
 * Supplies a constant movement-mode speed value of 2.5.
 */
using UnityEngine;

namespace PhantomBrigade.Overworld
{
    public static class BaseStatModifiers
    {
        public static float MoveModeSpeed()
        {
            return 2.5f;
        }
    }
}
