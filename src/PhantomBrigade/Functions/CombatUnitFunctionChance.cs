/*
 * Wraps other unit functions in conditions: a fixed chance, a chance read from difficulty, or a
 * unit check that picks between two lists. Each chance is clamped to 0..1 and compared with one
 * roll in 0..1, and the wrapped functions run only when the roll falls below it.
 */
using PhantomBrigade.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    [Serializable]
    public class CombatUnitFunctionChance : ICombatFunctionTargeted
    {
        public float chance = 0.5f;
        public ICombatFunctionTargeted function;

        public void Run(PersistentEntity unitPersistent)
        {
            float chanceClamped = Mathf.Clamp01(chance);

            // With chance 0.3, a roll of 0.25 runs the function and a roll of 0.3 does not; chance
            // 0 never runs it.
            if (UnityEngine.Random.Range(0f, 1f) < chanceClamped && function != null)
            {
                function.Run(unitPersistent);
            }
        }
    }

    [Serializable]
    public class CombatUnitFunctionChanceGroup : ICombatFunctionTargeted
    {
        public float chance = 0.5f;
        public List<ICombatFunctionTargeted> functions;

        public void Run(PersistentEntity unitPersistent)
        {
            float chanceClamped = Mathf.Clamp01(chance);

            // One roll decides the whole list, so either every non-null function runs or none
            // does.
            if (UnityEngine.Random.Range(0f, 1f) < chanceClamped && functions != null)
            {
                foreach (var function in functions)
                {
                    if (function == null)
                        continue;

                    function.Run(unitPersistent);
                }
            }
        }
    }

    [Serializable]
    public class CombatUnitFunctionChanceFromDifficulty : ICombatFunctionTargeted
    {
        public string key;
        public ICombatFunctionTargeted function;

        public void Run(PersistentEntity unitPersistent)
        {
            // The difficulty multiplier for key is used directly as a probability, so a multiplier
            // of 1.5 clamps to 1 and runs on nearly every roll.
            float valueChance = DifficultyUtility.GetMultiplier(key);
            float chanceClamped = Mathf.Clamp01(valueChance);

            if (UnityEngine.Random.Range(0f, 1f) < chanceClamped && function != null)
            {
                function.Run(unitPersistent);
            }
        }
    }

    [Serializable]
    public class CombatUnitFunctionsChecked : ICombatFunctionTargeted
    {
        public DataBlockScenarioSubcheckUnit unitCheck = new DataBlockScenarioSubcheckUnit();
        public List<ICombatFunctionTargeted> functions;
        public List<ICombatFunctionTargeted> functionsElse;

        public void Run(PersistentEntity unitPersistent)
        {
            // Exits before the check when functions is null, so functionsElse is not used in that
            // case either.
            if (functions == null)
                return;

            CombatEntity unitCombat = unitPersistent.GetLinkedCombatEntity();
            if (unitCombat == null)
                return;

            bool isMatching = true;

            // With no unitCheck set, the unit counts as matching and functions runs.
            if (unitCheck != null)
            {
                isMatching = ScenarioUtility.IsUnitMatchingCheck(unitPersistent, unitCombat, unitCheck);
            }

            List<ICombatFunctionTargeted> functionList = isMatching ? functions : functionsElse;

            if (functionList != null)
            {
                foreach (var function in functionList)
                {
                    if (function == null)
                        continue;

                    function.Run(unitPersistent);
                }
            }
        }
    }
}
