/*
 * Spawns and removes test trees of ECS entities built from area prop prototypes, for use in the
 * editor outside play mode. On enable, a static transform-only archetype is created once for all
 * instances. The first edit-mode Update then runs Spawn. Spawn first calls Cleanup, so only the
 * latest batch exists, and records every entity it creates in a list that Cleanup later destroys.
 * The spawn and cleanup flags are consumed by ForceRefreshCheck, which then schedules an ECS
 * update, and rebuildTest fires the hierarchy update action once.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Sirenix.OdinInspector;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Transforms;
using UnityEngine;
using UnityEngine.Animations;
using CustomRendering;

namespace Area
{
    [ExecuteInEditMode]
    public class AreaEditorTest : MonoBehaviour
    {
        #region Vars
        public bool spawnOnUpdate;

        public bool cleanupOnUpdate;

        public bool log = true;
        public bool propOverride = false;
        /// <summary>
        /// Read only when propOverride is true, in which case every spawned tree uses this
        /// prototype instead of a random one.
        /// </summary>
        public int propOverrideID = 20601;

        /// <summary>
        /// Number of parent entities per Spawn; each parent also gets one child per sub-object, and
        /// zero or less spawns nothing.
        /// </summary>
        public int propsToSpawn = 30;

        [HideInInspector]
        public bool rebuildTest;
        #endregion

        /// <summary>
        /// Not saved by Unity, so while it is false the next edit-mode Update performs one Spawn.
        /// </summary>
        [NonSerialized]
        private bool setupPerformedOnce;

        /// <summary>
        /// Holds every parent and child from the latest Spawn; null until the first Spawn, which
        /// makes Cleanup return early.
        /// </summary>
        [NonSerialized]
        private List<Entity> entities;

        [NonSerialized]
        private StringBuilder sb = new StringBuilder();

        /// <summary>
        /// Static, so shared by all instances: the first enabled instance that finds a world builds
        /// the archetype, and later ones reuse it.
        /// </summary>
        private static bool ecsInitialized;
        private static EntityArchetype archetype;

        private void CheckECSInitialization()
        {
            World world = UtilityECS.GetOrCreateWorld();
            // Leaves ecsInitialized false when no world exists, so a later OnEnable can retry.
            if (world == null || ecsInitialized)
                return;

            ecsInitialized = true;

            Debug.Log("Test archetypes initialized");

            // Only transform components; Spawn adds rendering, shader and parenting components to
            // children afterwards.
            archetype = world.EntityManager.CreateArchetype
            (
                typeof(Translation),
                typeof(Rotation),
                typeof(NonUniformScale)
            );
        }

        private void OnEnable()
        {
            CheckECSInitialization();
        }

        private void Update()
        {
            if (Application.isPlaying)
                return;

            CheckSetup();

            if (rebuildTest)
            {
                // Reset before the call so a single toggle triggers exactly one hierarchy update.
                rebuildTest = false;
                UpdateHierarchy();
            }
        }

        void OnDestroy()
        {
            Cleanup();
        }

        void ForceRefreshCheck()
        {
            if (cleanupOnUpdate)
                Cleanup();

            if (spawnOnUpdate)
                Spawn();

            // With neither flag set, nothing is cleared and no ECS update is scheduled.
            if (!cleanupOnUpdate && !spawnOnUpdate)
                return;

            cleanupOnUpdate = false;
            spawnOnUpdate = false;

            // Scheduled after spawning or cleanup so the world processes the changed entities.
            UtilityECS.ScheduleUpdate();
        }

        void ClickSpawn()
        {
            // Spawn also calls Cleanup first, so the spawn flag alone would replace the batch as
            // well.
            cleanupOnUpdate = true;
            spawnOnUpdate = true;
        }

        void ClickCleanup()
        {
            cleanupOnUpdate = true;
        }

        void CheckSetup()
        {
            if (setupPerformedOnce)
                return;

            setupPerformedOnce = true;

            Spawn();
        }

        void Spawn()
        {
            World world = UtilityECS.GetOrCreateWorld();
            // Spawn needs the archetype from CheckECSInitialization; without it, nothing is
            // created.
            if (world == null || !ecsInitialized)
                return;

            // Destroys the previous batch so repeated spawns do not pile up entities.
            Cleanup();

            ShaderGlobalHelper.CheckGlobals();
            AreaAssetHelper.CheckResources();

            entities = new List<Entity>();
            var entityManager = world.EntityManager;

            for (int i = 0; i < propsToSpawn; i++)
            {
                AreaPropPrototypeData targetPrototype = null;

                if (!propOverride)
                    targetPrototype = AreaAssetHelper.propsPrototypesList[UnityEngine.Random.Range(0, AreaAssetHelper.propsPrototypesList.Count)];
                else
                    targetPrototype = AreaAssetHelper.GetPropPrototype(propOverrideID);

                // Prototypes that are missing or have no sub-objects are skipped, and no parent
                // entity is created for them.
                if (targetPrototype != null && targetPrototype.subObjects != null)
                {
                    if (log)
                    {
                        // The builder is reused, and clearing it here keeps each log message to
                        // one tree.
                        sb.Clear();
                        sb.Append("Spawning an entity tree from prototype ");
                        sb.Append(targetPrototype.name);
                        sb.Append(" | Sub-objects: ");
                        sb.Append(targetPrototype.subObjects.Count);
                    }

                    Entity parent = entityManager.CreateEntity(archetype);

                    entities.Add(parent);

                    // A random point within radius 10 on the XZ plane at height 0; an offset of
                    // (3, -4) gives position (3, 0, -4).
                    Vector2 targetOffset = UnityEngine.Random.insideUnitCircle * 10f;
                    float3 targetPosition = new float3(targetOffset.x, 0f, targetOffset.y);
                    
                    bool setStatic = false;
                    bool useNames = true;

                    if (useNames)
                    {
                        StringProvider.SetOnEntity(parent, entityManager, targetPrototype.prefab.name);
                    }

                    if (setStatic)
                    {
                        entityManager.AddComponentData(parent, new Static());
                    }

                    // SetComponentData works here because the archetype already contains these
                    // three components.
                    entityManager.SetComponentData(parent, new Translation { Value = targetPosition });
                    entityManager.SetComponentData(parent, new Rotation { Value = quaternion.identity });
                    entityManager.SetComponentData(parent, new NonUniformScale { Value = new float3(1f, 1f, 1f) });

                    for (int p = 0; p < targetPrototype.subObjects.Count; p++)
                    {
                        AreaPropSubObject targetSubObject = targetPrototype.subObjects[p];

                        InstancedMeshRenderer instancedRenderer = AreaAssetHelper.GetInstancedModel(targetSubObject.modelID);

                        if (log)
                        {
                            sb.Append("\n - ");
                            sb.Append(p);
                            sb.Append(": ");
                            sb.Append(targetSubObject.name);
                        }

                        Entity child = entityManager.CreateEntity(archetype);

                        entities.Add(child);
                        
                        if (useNames)
                        {
                            StringProvider.SetOnEntity(child, entityManager, targetSubObject.name);
                        }

                        if (setStatic)
                        {
                            entityManager.AddComponentData(child, new Static());
                        }

                        // Sub-object transforms are local values, resolved against the parent
                        // through the Parent and LocalToParent components added below.
                        entityManager.SetComponentData(child, new Translation { Value = targetSubObject.position });
                        entityManager.SetComponentData(child, new Rotation { Value = targetSubObject.rotation });
                        entityManager.SetComponentData(child, new NonUniformScale { Value = targetSubObject.scale });

                        entityManager.AddComponentData(child, new PropTag());
                        // Shared component data, so children with the same renderer value are
                        // grouped together by the entity manager.
                        entityManager.AddSharedComponentData(child, instancedRenderer);
                        // Every child gets the same fixed starting values for these shader
                        // properties.
                        entityManager.AddComponentData(child, new ScaleShaderProperty { property = new HalfVector4(1f, 1f, 1f, 1f) });
                        entityManager.AddComponentData(child, new HSBOffsetProperty { property = new HalfVector8(new HalfVector4(0f, 0.5f, 0.5f, 1f), new HalfVector4(0f, 0.5f, 0.5f, 1f)) });
                        entityManager.AddComponentData(child, new PackedPropShaderProperty { property = new HalfVector4(1f, 0f, 1f, 0f) });
                        // Links the child to its parent so the transform system derives the
                        // child's world transform from the parent's.
                        entityManager.AddComponentData(child, new Parent { Value = parent });
                        entityManager.AddComponent(child, typeof(LocalToParent));
                    }

                    // One message per tree, written after all of its sub-object lines have been
                    // appended.
                    if (log)
                        Debug.Log(sb.ToString());
                }
            }
        }

        void Cleanup()
        {
            World world = UtilityECS.GetOrCreateWorld();

            // entities is null if Spawn has never run, so there is nothing to destroy.
            if (world == null || !ecsInitialized || entities == null)
                return;

            EntityManager entityManager = world.EntityManager;

            for (int i = 0; i < entities.Count; i++)
            {
                // Skips entities that no longer exist in the world.
                if(entityManager.Exists(entities[i]))
                    entityManager.DestroyEntity(entities[i]);
            }

            // The list is cleared rather than discarded, so a repeated Cleanup does nothing.
            entities.Clear();
        }

        void UpdateHierarchy()
        {
            // Does nothing when no action is registered.
            EntitySceneTest.updateAction?.Invoke();
        }
    }
}
