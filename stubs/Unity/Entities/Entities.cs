// Stand-in for Unity.Entities: a small entity store that keeps each entity's components as set; no systems run.
using System;
using System.Collections.Generic;

namespace Unity.Entities
{
    public interface IComponentData { }

    public interface ISharedComponentData { }

    public struct Entity : IEquatable<Entity>
    {
        public int Index;
        public int Version;
        public bool Equals(Entity other) => Index == other.Index && Version == other.Version;
        public override bool Equals(object obj) => obj is Entity e && Equals(e);
        public override int GetHashCode() => Index * 397 ^ Version;
        public static bool operator ==(Entity a, Entity b) => a.Equals(b);
        public static bool operator !=(Entity a, Entity b) => !a.Equals(b);
        public override string ToString() => $"Entity({Index}:{Version})";
    }

    public struct ComponentType
    {
        public Type Type;
        public ComponentType(Type type) { Type = type; }
        public static implicit operator ComponentType(Type type) => new ComponentType(type);
    }

    public struct EntityArchetype
    {
        internal ComponentType[] Types;
    }

    public sealed class World
    {
        private static World defaultWorld;

        /// <summary>The engine makes this world when the player starts; here it is made on first use.</summary>
        public static World DefaultGameObjectInjectionWorld
        {
            get => defaultWorld ??= new World("Default World");
            set => defaultWorld = value;
        }

        public string Name { get; }
        public EntityManager EntityManager { get; }
        public World(string name) { Name = name; EntityManager = new EntityManager(); }
    }

    public sealed class EntityManager
    {
        private readonly Dictionary<int, Dictionary<Type, object>> components = new Dictionary<int, Dictionary<Type, object>>();
        private readonly Dictionary<int, int> versions = new Dictionary<int, int>();
        private readonly Dictionary<int, string> names = new Dictionary<int, string>();
        private int nextIndex = 1;

        public EntityArchetype CreateArchetype(params ComponentType[] types) => new EntityArchetype { Types = types ?? new ComponentType[0] };

        public Entity CreateEntity(EntityArchetype archetype)
        {
            // Indices are never reused here, so every entity keeps version 1; Unity.Entities
            // reuses freed indices with a raised version.
            var entity = new Entity { Index = nextIndex++, Version = 1 };
            versions[entity.Index] = entity.Version;
            var set = new Dictionary<Type, object>();
            foreach (var t in archetype.Types ?? new ComponentType[0])
                set[t.Type] = Activator.CreateInstance(t.Type);
            components[entity.Index] = set;
            return entity;
        }

        public bool Exists(Entity entity) => versions.TryGetValue(entity.Index, out int v) && v == entity.Version;

        public void DestroyEntity(Entity entity)
        {
            if (!Exists(entity)) return;
            versions.Remove(entity.Index);
            components.Remove(entity.Index);
            names.Remove(entity.Index);
        }

        private Dictionary<Type, object> Of(Entity entity)
        {
            if (!Exists(entity)) throw new ArgumentException($"{entity} does not exist");
            return components[entity.Index];
        }

        public bool AddComponent(Entity entity, ComponentType type) { var set = Of(entity); if (set.ContainsKey(type.Type)) return false; set[type.Type] = Activator.CreateInstance(type.Type); return true; }
        public bool AddComponentData<T>(Entity entity, T data) where T : struct, IComponentData { var set = Of(entity); bool added = !set.ContainsKey(typeof(T)); set[typeof(T)] = data; return added; }
        public void SetComponentData<T>(Entity entity, T data) where T : struct, IComponentData
        {
            var set = Of(entity);
            if (!set.ContainsKey(typeof(T))) throw new ArgumentException($"{entity} has no {typeof(T).Name}");
            set[typeof(T)] = data;
        }
        public void SetName(Entity entity, string name) { Of(entity); names[entity.Index] = name; }
        public void AddSharedComponentData<T>(Entity entity, T data) where T : struct, ISharedComponentData => Of(entity)[typeof(T)] = data;
    }
}
