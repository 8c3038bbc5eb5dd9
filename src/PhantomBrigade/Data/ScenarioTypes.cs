/*
 * Types for scenario flow: when a transition is evaluated, which fallback applies to an outcome,
 * delegate shapes for scenario and scenario-state functions, a struct describing a state call, and
 * the string keys naming those functions.
 */
using UnityEngine;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Overworld;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld.Components;

namespace PhantomBrigade.Data
{
    public enum ScenarioTransitionEvaluation
    {
        OnStateChange,

        OnExecutionStart,

        OnExecutionEnd,

        OnRealTime
    }

    public enum OutcomeFallbackMode
    {
        None,
        Exit,
        CurrentStep,
        SpecificStep
    }

    /// <summary>
    /// Scenario functions receive the hosting overworld entity, the scenario and a victory flag;
    /// state functions receive a state key in place of the flag.
    /// </summary>
    public delegate void ScenarioFunctionDelegate(OverworldEntity host, DataContainerScenario scenario, bool victory);
    public delegate void ScenarioStateFunctionDelegate(OverworldEntity host, DataContainerScenario scenario, string stateKey);

    /// <summary>
    /// This is a struct, so a default instance has null call and state, outcomeChecked false and
    /// outcomeRequired 0.
    /// </summary>
    public struct ScenarioStateCallDescription
    {
        public string call;
        public string state;
        public bool outcomeChecked;
        public int outcomeRequired;
    }

    /// <summary>
    /// Each key's value equals its field name.
    /// </summary>
    public static class ScenarioFunctionKeys
    {
        // Capital
        public const string OnEndTutorialIntro = "OnEndTutorialIntro";
        public const string OnEndCapital = "OnEndCapital";

        // Mountain Base
        public const string OnEndMountainBase = "OnEndMountainBase";
    }

    public static class ScenarioStateFunctionKeys
    {
        public const string OnLootObjectiveCapture = "OnLootObjectiveCapture";
    }
}
