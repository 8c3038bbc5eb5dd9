/*
 * Holds the colors an interactable UI element takes when hovered, pressed or locked; Serializable
 * lets Unity save and edit the block.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;
using UserInput = Rewired.Player;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockUIColorInteractable
    {
        public Color hovered;
        public Color pressed;
        public Color locked;
    }
}
