// Replacement for Entitas' group: the live set of a context's entities that a matcher accepts, with events as entities enter, leave or change.
using System.Collections;
using System.Collections.Generic;

namespace Entitas
{
    public delegate void GroupChanged<TEntity>(IGroup<TEntity> group, TEntity entity, int index, IComponent component) where TEntity : class, IEntity;

    public interface IGroup<TEntity> : IEnumerable<TEntity> where TEntity : class, IEntity
    {
        event GroupChanged<TEntity> OnEntityAdded;
        event GroupChanged<TEntity> OnEntityRemoved;

        int count { get; }
        IMatcher<TEntity> matcher { get; }

        void HandleEntitySilently(TEntity entity);
        GroupChanged<TEntity> HandleEntity(TEntity entity);
        void UpdateEntity(TEntity entity, int index, IComponent previousComponent, IComponent newComponent);
        TEntity[] GetEntities();
        List<TEntity> GetEntities(List<TEntity> buffer);
        TEntity GetSingleEntity();
    }

    public class Group<TEntity> : IGroup<TEntity> where TEntity : class, IEntity
    {
        public event GroupChanged<TEntity> OnEntityAdded;
        public event GroupChanged<TEntity> OnEntityRemoved;

        readonly IMatcher<TEntity> _matcher;
        readonly HashSet<TEntity> _entities = new HashSet<TEntity>();
        TEntity[] _entitiesCache;
        TEntity _singleEntityCache;

        public Group(IMatcher<TEntity> matcher)
        {
            _matcher = matcher;
        }

        public int count => _entities.Count;
        public IMatcher<TEntity> matcher => _matcher;

        /// <summary>Brings membership in line with the matcher without raising events.</summary>
        public void HandleEntitySilently(TEntity entity)
        {
            if (_matcher.Matches(entity))
                Add(entity);
            else
                Remove(entity);
        }

        /// <summary>Brings membership in line and returns the event the caller must raise (null when nothing changed or nobody listens).</summary>
        public GroupChanged<TEntity> HandleEntity(TEntity entity)
        {
            if (_matcher.Matches(entity))
                return Add(entity) ? OnEntityAdded : null;
            return Remove(entity) ? OnEntityRemoved : null;
        }

        /// <summary>A replaced component counts as a removal of the old value and an addition of the new one.</summary>
        public void UpdateEntity(TEntity entity, int index, IComponent previousComponent, IComponent newComponent)
        {
            if (!_entities.Contains(entity))
                return;
            OnEntityRemoved?.Invoke(this, entity, index, previousComponent);
            OnEntityAdded?.Invoke(this, entity, index, newComponent);
        }

        bool Add(TEntity entity)
        {
            if (!entity.isEnabled || !_entities.Add(entity))
                return false;
            _entitiesCache = null;
            _singleEntityCache = null;
            return true;
        }

        bool Remove(TEntity entity)
        {
            if (!_entities.Remove(entity))
                return false;
            _entitiesCache = null;
            _singleEntityCache = null;
            return true;
        }

        /// <summary>The array is shared until the group changes; callers may destroy entities while walking it.</summary>
        public TEntity[] GetEntities()
        {
            if (_entitiesCache == null)
            {
                _entitiesCache = new TEntity[_entities.Count];
                _entities.CopyTo(_entitiesCache);
            }
            return _entitiesCache;
        }

        /// <summary>Clears the buffer, fills it with the group's entities and returns it.</summary>
        public List<TEntity> GetEntities(List<TEntity> buffer)
        {
            buffer.Clear();
            buffer.AddRange(_entities);
            return buffer;
        }

        /// <summary>Null when the group is empty; more than one entity is an error.</summary>
        public TEntity GetSingleEntity()
        {
            if (_singleEntityCache == null)
            {
                if (_entities.Count == 1)
                {
                    foreach (var entity in _entities)
                        _singleEntityCache = entity;
                }
                else if (_entities.Count > 1)
                {
                    throw new EntitasException("Cannot get the single entity from " + this + "!", "The group holds " + _entities.Count + " entities.");
                }
            }
            return _singleEntityCache;
        }

        public IEnumerator<TEntity> GetEnumerator() => _entities.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => "Group(" + _matcher + ")";
    }
}
