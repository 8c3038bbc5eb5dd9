/*
 * Wraps one behavior-tree node in a ScriptableObject and relays value changes through an optional
 * callback, which is skipped when none is attached.
 */
using System;
using PhantomBrigade.AIOverworld.BT;
using UnityEngine;

namespace Content.Code.CombatOverhaul.Production.Features.AI.Overworld.BehaviourTree
{
    public class BehaviorEditorNodeInspector : ScriptableObject
    {
        public BTNode node;
        public Action onValueChanged;

        private void OnValueChanged()
        {
            onValueChanged?.Invoke();
        }
    }
}
