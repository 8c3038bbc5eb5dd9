using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A node of the unit director tree. When its checks pass, it may first move the evaluation to
    /// another unit (selfChange), runs its functions, then evaluates its children the same way.
    /// The tree fields are filled by the director after loading.
    /// </summary>
    public class DataBlockUnitDirectorNode : DataBlockUnitDirectorChecked
    {
        public string name;
        public DataBlockComment comment;
        public DataBlockUnitDirectorSelfChange selfChange;
        public DataBlockUnitDirectorFunctionGroup functions;
        public List<DataBlockUnitDirectorNode> children;

        [YamlIgnore, HideInInspector] public DataBlockUnitDirectorNode treeParent;
        [YamlIgnore, HideInInspector] public int treeDepth;
        [YamlIgnore, HideInInspector] public int treeIndex;
        [YamlIgnore, HideInInspector] public string hierarchyTextCached;

        /// <summary>
        /// Drops the empty child slots left by editing.
        /// </summary>
        public void OnDataChanges ()
        {
            children?.RemoveAll (child => child == null);
        }

        /// <summary>
        /// Moves the evaluation to the unit named by selfChange. Returns false when that unit or
        /// its combat entity can't be found; without selfChange the unit stays as it is.
        /// </summary>
        public bool EvaluateSelfChange (ref PersistentEntity unitPersistent, ref CombatEntity unitCombat)
        {
            if (selfChange == null || string.IsNullOrEmpty (selfChange.unitKey))
                return unitPersistent != null && unitCombat != null;

            var unitPersistentOther = IDUtility.GetPersistentEntity (selfChange.unitKey);
            var unitCombatOther = unitPersistentOther != null ? IDUtility.GetLinkedCombatEntity (unitPersistentOther) : null;
            if (unitCombatOther == null)
                return false;

            unitPersistent = unitPersistentOther;
            unitCombat = unitCombatOther;
            return true;
        }

        /// <summary>
        /// Runs the global functions, then the targeted ones on the unit itself, on the units this
        /// node's filter found (links), or on those its parent's filter found (linksParent).
        /// </summary>
        public void ExecuteEffects (PersistentEntity unitPersistent, CombatEntity unitCombat, List<PersistentEntity> links, List<PersistentEntity> linksParent)
        {
            if (functions == null)
                return;

            if (functions.functionsGlobal != null)
            {
                foreach (var function in functions.functionsGlobal)
                    function?.Run ();
            }

            if (functions.functionsTargeted == null)
                return;

            List<PersistentEntity> targets = null;
            switch (functions.functionsTargetedContext)
            {
                case DirectorTargetedFunctionContext.FilteredUnits: targets = links; break;
                case DirectorTargetedFunctionContext.FilteredUnitsInParent: targets = linksParent; break;
            }

            foreach (var function in functions.functionsTargeted)
            {
                if (function == null)
                    continue;

                if (functions.functionsTargetedContext == DirectorTargetedFunctionContext.Self)
                {
                    function.Run (unitPersistent);
                    continue;
                }

                if (targets == null)
                    continue;
                foreach (var target in targets)
                {
                    if (target != null)
                        function.Run (target);
                }
            }
        }

        /// <summary>
        /// Evaluates the enabled children in order; path names the node in the log.
        /// </summary>
        public void EvaluateChildren (PersistentEntity unitPersistent, CombatEntity unitCombat, string path, List<PersistentEntity> links)
        {
            if (children == null)
                return;

            for (int i = 0; i < children.Count; ++i)
            {
                var child = children[i];
                if (child == null || !child.enabled)
                    continue;

                var unitPersistentChild = unitPersistent;
                var unitCombatChild = unitCombat;
                if (!child.EvaluateSelfChange (ref unitPersistentChild, ref unitCombatChild))
                    continue;

                string pathChild = path + "/" + i;
                if (!child.IsPassed (unitPersistentChild, unitCombatChild, out var linksChild))
                    continue;

                if (DataShortcuts.sim.logCompositeBehavior)
                    Debug.Log ($"Unit {unitPersistentChild.ToLog ()} | Director node {pathChild} ({child.name}) validated, applying effects");

                child.ExecuteEffects (unitPersistentChild, unitCombatChild, linksChild, links);
                child.EvaluateChildren (unitPersistentChild, unitCombatChild, pathChild, linksChild);
            }
        }
    }
}
