/*
 * Exercises the generated Entitas contexts: the primary index on Id as entities change and return
 * to the pool, groups built from generated matchers, unique flags, and the AI event and cleanup
 * systems reacting to asset changes.
 */
using System.Collections.Generic;
using Entitas;
using Xunit;

namespace Tests.Entitas
{
    public class GeneratedContextsTests
    {
        /// <summary>
        /// Keeps creation index and asset value per notification, so the tests can count them and
        /// see which value each carried.
        /// </summary>
        sealed class AssetListener : IAIAnyAssetListener
        {
            public readonly List<string> heard = new List<string>();

            public void OnAnyAsset(AIEntity entity, string s) => heard.Add(entity.creationIndex + ":" + s);
        }

        [Fact]
        public void IdIndexFollowsReplaceAndDestroyAndDestroyedEntityIsReused()
        {
            var contexts = new Contexts();
            contexts.SubscribeToId();
            var combat = contexts.combat;
            var index = (PrimaryEntityIndex<CombatEntity, int>)combat.GetEntityIndex(Contexts.Id);

            var a = combat.CreateEntity();
            Assert.Equal(a.creationIndex, a.id.id);
            Assert.Same(a, index.GetEntity(a.id.id));

            a.ReplaceId(42);
            Assert.Same(a, index.GetEntity(42));
            // The first entity had creation index and id 0; once replaced by 42, the old key 0
            // maps to nothing.
            Assert.Null(index.GetEntity(0));

            a.Destroy();
            Assert.Null(index.GetEntity(42));
            Assert.Equal(0, combat.count);

            var b = combat.CreateEntity();
            // Destroy sends the entity back to the context's pool, so the next creation returns
            // the same object, enabled, with creation index 1 and so id 1.
            Assert.Same(a, b);
            Assert.True(b.isEnabled);
            Assert.Equal(1, b.id.id);
        }

        [Fact]
        public void GroupsByGeneratedMatchersFollowFlagsAndUniqueComponents()
        {
            var ai = new Contexts().aI;
            var agents = ai.GetGroup(AIMatcher.AllOf(AIMatcher.ActiveAgent).NoneOf(AIMatcher.Destroyed));
            Assert.Same(agents, ai.GetGroup(AIMatcher.AllOf(AIMatcher.ActiveAgent).NoneOf(AIMatcher.Destroyed)));

            var e = ai.CreateEntity();
            e.isActiveAgent = true;
            Assert.Equal(1, agents.count);
            e.isDestroyed = true;
            Assert.Equal(0, agents.count);

            Assert.False(ai.isFullReplanningRequest);
            ai.isFullReplanningRequest = true;
            // Setting the unique flag twice still leaves one entity; clearing it leaves no flag
            // entity behind.
            ai.isFullReplanningRequest = true;
            Assert.Single(ai.GetGroup(AIMatcher.FullReplanningRequest).GetEntities());
            ai.isFullReplanningRequest = false;
            Assert.Null(ai.fullReplanningRequestEntity);
            Assert.Throws<EntitasException>(() => ai.CreateEntity().RemoveAsset());
        }

        [Fact]
        public void EventAndCleanupSystemsReactToCollectedChangesOnly()
        {
            var contexts = new Contexts();
            var ai = contexts.aI;
            var systems = new Feature();
            systems.Add(new AIEventSystems(contexts));
            systems.Add(new AICleanupSystems(contexts));
            var listener = new AssetListener();
            ai.CreateEntity().AddAIAnyAssetListener(listener);

            var e = ai.CreateEntity();
            e.AddAsset("a");
            e.ReplaceAsset("b");
            // Add then replace before one Execute yields a single notification carrying the latest
            // value, b.
            systems.Execute();
            Assert.Equal(new[] { e.creationIndex + ":b" }, listener.heard);

            e.RemoveAsset();
            systems.Execute();
            // Removing the asset notifies nothing.
            Assert.Single(listener.heard);

            e.AddAsset("c");
            e.isDestroyed = true;
            systems.Cleanup();
            // Cleanup removed the destroyed entity, so only the listener's entity is left, and the
            // c added to it never reaches the listener.
            Assert.Equal(1, ai.count);
            systems.Execute();
            Assert.Single(listener.heard);
        }
    }
}
