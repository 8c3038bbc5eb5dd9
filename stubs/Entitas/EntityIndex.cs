// Replacement for Entitas' entity indexes: map a key read from a component to the entities of a group, kept current as the group changes.
using System;
using System.Collections.Generic;

namespace Entitas
{
    public interface IEntityIndex
    {
        string name { get; }
    }

    public abstract class AbstractEntityIndex<TEntity, TKey> : IEntityIndex where TEntity : class, IEntity
    {
        readonly string _name;
        protected readonly IGroup<TEntity> _group;
        protected readonly Func<TEntity, IComponent, TKey> _getKey;

        protected AbstractEntityIndex(string name, IGroup<TEntity> group, Func<TEntity, IComponent, TKey> getKey)
        {
            _name = name;
            _group = group;
            _getKey = getKey;
            // A replace reaches the index as a removal under the old component and an addition under the new one.
            group.OnEntityAdded += (g, entity, index, component) => AddEntity(_getKey(entity, component), entity);
            group.OnEntityRemoved += (g, entity, index, component) => RemoveEntity(_getKey(entity, component), entity);
            // Entitas passes a null component when it indexes the entities already in the group
            // and lets getKey read the entity. This stub passes the component at the matcher's
            // lowest index instead.
            var keyIndex = group.matcher.indices[0];
            foreach (var entity in group.GetEntities())
                AddEntity(_getKey(entity, entity.GetComponent(keyIndex)), entity);
        }

        public string name => _name;

        protected abstract void AddEntity(TKey key, TEntity entity);

        protected abstract void RemoveEntity(TKey key, TEntity entity);

        public override string ToString() => _name;
    }

    public class EntityIndex<TEntity, TKey> : AbstractEntityIndex<TEntity, TKey> where TEntity : class, IEntity
    {
        readonly Dictionary<TKey, HashSet<TEntity>> _index = new Dictionary<TKey, HashSet<TEntity>>();

        public EntityIndex(string name, IGroup<TEntity> group, Func<TEntity, IComponent, TKey> getKey) : base(name, group, getKey)
        {
        }

        /// <summary>The live set for the key; empty when no entity has it.</summary>
        public HashSet<TEntity> GetEntities(TKey key)
        {
            if (!_index.TryGetValue(key, out var entities))
            {
                entities = new HashSet<TEntity>();
                _index.Add(key, entities);
            }
            return entities;
        }

        protected override void AddEntity(TKey key, TEntity entity)
        {
            if (key != null)
                GetEntities(key).Add(entity);
        }

        protected override void RemoveEntity(TKey key, TEntity entity)
        {
            if (key != null && _index.TryGetValue(key, out var entities))
                entities.Remove(entity);
        }
    }

    public class PrimaryEntityIndex<TEntity, TKey> : AbstractEntityIndex<TEntity, TKey> where TEntity : class, IEntity
    {
        readonly Dictionary<TKey, TEntity> _index = new Dictionary<TKey, TEntity>();

        public PrimaryEntityIndex(string name, IGroup<TEntity> group, Func<TEntity, IComponent, TKey> getKey) : base(name, group, getKey)
        {
        }

        /// <summary>The entity with the key, or null.</summary>
        public TEntity GetEntity(TKey key)
        {
            if (key != null && _index.TryGetValue(key, out var entity))
                return entity;
            return null;
        }

        protected override void AddEntity(TKey key, TEntity entity)
        {
            if (key == null)
                return;
            // Entitas throws whenever the key is already present, while this stub lets the same
            // entity be added again under its key.
            if (_index.TryGetValue(key, out var existing) && existing != entity)
                throw new EntitasException("Entity for key '" + key + "' already exists in index '" + name + "'!", "Only one entity may have a given key in a primary entity index.");
            _index[key] = entity;
        }

        protected override void RemoveEntity(TKey key, TEntity entity)
        {
            if (key != null && _index.TryGetValue(key, out var existing) && existing == entity)
                _index.Remove(key);
        }
    }
}
