// Replacement for Entitas' context: creates and reuses entities, keeps the groups by matcher up to date and holds the entity indexes.
using System;
using System.Collections.Generic;

namespace Entitas
{
    public delegate void ContextEntityChanged(IContext context, IEntity entity);

    public class ContextInfo
    {
        public readonly string name;
        public readonly string[] componentNames;
        public readonly Type[] componentTypes;

        public ContextInfo(string name, string[] componentNames, Type[] componentTypes)
        {
            this.name = name;
            this.componentNames = componentNames;
            this.componentTypes = componentTypes;
        }
    }

    public interface IContext
    {
        event ContextEntityChanged OnEntityCreated;
        event ContextEntityChanged OnEntityWillBeDestroyed;
        event ContextEntityChanged OnEntityDestroyed;

        ContextInfo contextInfo { get; }
        int count { get; }

        void DestroyAllEntities();
        void AddEntityIndex(IEntityIndex entityIndex);
        IEntityIndex GetEntityIndex(string name);
        void Reset();
    }

    public interface IContext<TEntity> : IContext where TEntity : class, IEntity
    {
        TEntity CreateEntity();
        TEntity[] GetEntities();
        IGroup<TEntity> GetGroup(IMatcher<TEntity> matcher);
    }

    public interface IContexts
    {
        IContext[] allContexts { get; }
    }

    public class Context<TEntity> : IContext<TEntity> where TEntity : class, IEntity
    {
        public event ContextEntityChanged OnEntityCreated;
        public event ContextEntityChanged OnEntityWillBeDestroyed;
        public event ContextEntityChanged OnEntityDestroyed;

        readonly int _totalComponents;
        readonly int _startCreationIndex;
        readonly Stack<IComponent>[] _componentPools;
        readonly ContextInfo _contextInfo;
        readonly Func<IEntity, IAERC> _aercFactory;
        readonly Func<TEntity> _entityFactory;

        readonly HashSet<TEntity> _entities = new HashSet<TEntity>();
        readonly Stack<TEntity> _reusableEntities = new Stack<TEntity>();
        readonly HashSet<TEntity> _retainedEntities = new HashSet<TEntity>();
        readonly Dictionary<IMatcher<TEntity>, IGroup<TEntity>> _groups = new Dictionary<IMatcher<TEntity>, IGroup<TEntity>>();
        readonly List<IGroup<TEntity>>[] _groupsForIndex;
        readonly Dictionary<string, IEntityIndex> _entityIndices = new Dictionary<string, IEntityIndex>();

        int _creationIndex;
        TEntity[] _entitiesCache;

        readonly EntityComponentChanged _cachedComponentChanged;
        readonly EntityComponentReplaced _cachedComponentReplaced;
        readonly EntityEvent _cachedEntityReleased;
        readonly EntityEvent _cachedDestroyEntity;

        public Context(int totalComponents, int startCreationIndex, ContextInfo contextInfo, Func<IEntity, IAERC> aercFactory, Func<TEntity> entityFactory)
        {
            _totalComponents = totalComponents;
            _startCreationIndex = startCreationIndex;
            _creationIndex = startCreationIndex;
            // Entitas replaces a null contextInfo with a default one and throws when its component
            // names do not number totalComponents. This stub keeps null as given and checks no
            // count, so entities are then initialized with null info.
            _contextInfo = contextInfo;
            _aercFactory = aercFactory ?? (entity => new SafeAERC(entity));
            _entityFactory = entityFactory;
            _componentPools = new Stack<IComponent>[totalComponents];
            _groupsForIndex = new List<IGroup<TEntity>>[totalComponents];

            _cachedComponentChanged = UpdateGroupsComponentAddedOrRemoved;
            _cachedComponentReplaced = UpdateGroupsComponentReplaced;
            _cachedEntityReleased = OnEntityReleased;
            _cachedDestroyEntity = OnDestroyEntity;
        }

        public ContextInfo contextInfo => _contextInfo;
        public int count => _entities.Count;
        /// <summary>Destroyed entities that something still retains.</summary>
        public int retainedEntitiesCount => _retainedEntities.Count;

        /// <summary>Takes a destroyed and released entity back when there is one, else builds a new one.</summary>
        public TEntity CreateEntity()
        {
            TEntity entity;
            if (_reusableEntities.Count > 0)
            {
                entity = _reusableEntities.Pop();
                entity.Reactivate(_creationIndex++);
            }
            else
            {
                entity = _entityFactory();
                entity.Initialize(_creationIndex++, _totalComponents, _componentPools, _contextInfo, _aercFactory(entity));
            }

            _entities.Add(entity);
            entity.Retain(this);
            _entitiesCache = null;
            entity.OnComponentAdded += _cachedComponentChanged;
            entity.OnComponentRemoved += _cachedComponentChanged;
            entity.OnComponentReplaced += _cachedComponentReplaced;
            entity.OnEntityReleased += _cachedEntityReleased;
            entity.OnDestroyEntity += _cachedDestroyEntity;

            OnEntityCreated?.Invoke(this, entity);
            return entity;
        }

        public void DestroyAllEntities()
        {
            foreach (var entity in GetEntities())
                entity.Destroy();
            // Entitas throws here when destroyed entities are still retained after the loop. This
            // stub does not, and such entities stay in the retained set until something releases
            // them.
            _entities.Clear();
            _entitiesCache = null;
        }

        public TEntity[] GetEntities()
        {
            if (_entitiesCache == null)
            {
                _entitiesCache = new TEntity[_entities.Count];
                _entities.CopyTo(_entitiesCache);
            }
            return _entitiesCache;
        }

        /// <summary>Equal matchers share one group, filled with the entities that already match.</summary>
        public IGroup<TEntity> GetGroup(IMatcher<TEntity> matcher)
        {
            if (_groups.TryGetValue(matcher, out var group))
                return group;

            group = new Group<TEntity>(matcher);
            foreach (var entity in GetEntities())
                group.HandleEntitySilently(entity);
            // Entitas also raises a group-created event on the context at this point; this stub
            // has no such event.
            _groups.Add(matcher, group);

            foreach (var index in matcher.indices)
                (_groupsForIndex[index] ?? (_groupsForIndex[index] = new List<IGroup<TEntity>>())).Add(group);
            return group;
        }

        public void AddEntityIndex(IEntityIndex entityIndex)
        {
            if (_entityIndices.ContainsKey(entityIndex.name))
                throw new EntitasException("Cannot add EntityIndex '" + entityIndex.name + "' to context '" + this + "'!", "An EntityIndex with this name has already been added.");
            _entityIndices.Add(entityIndex.name, entityIndex);
        }

        public IEntityIndex GetEntityIndex(string name)
        {
            if (!_entityIndices.TryGetValue(name, out var entityIndex))
                throw new EntitasException("Cannot get EntityIndex '" + name + "' from context '" + this + "'!", "No EntityIndex with this name has been added.");
            return entityIndex;
        }

        /// <summary>Destroys every entity and starts the creation index over; groups and indexes stay.</summary>
        public void Reset()
        {
            DestroyAllEntities();
            _creationIndex = _startCreationIndex;
        }

        void UpdateGroupsComponentAddedOrRemoved(IEntity entity, int index, IComponent component)
        {
            var groups = _groupsForIndex[index];
            if (groups == null)
                return;
            var tEntity = (TEntity)entity;
            // Membership is decided for every group first, then the events go out, so a listener sees all groups settled.
            var events = new GroupChanged<TEntity>[groups.Count];
            for (int i = 0; i < groups.Count; i++)
                events[i] = groups[i].HandleEntity(tEntity);
            for (int i = 0; i < events.Length; i++)
                events[i]?.Invoke(groups[i], tEntity, index, component);
        }

        void UpdateGroupsComponentReplaced(IEntity entity, int index, IComponent previousComponent, IComponent newComponent)
        {
            var groups = _groupsForIndex[index];
            if (groups == null)
                return;
            var tEntity = (TEntity)entity;
            foreach (var group in groups.ToArray())
                group.UpdateEntity(tEntity, index, previousComponent, newComponent);
        }

        void OnDestroyEntity(IEntity entity)
        {
            var tEntity = (TEntity)entity;
            if (!_entities.Remove(tEntity))
                throw new EntitasException("Cannot destroy " + entity + "!", "It does not belong to context '" + this + "'.");
            _entitiesCache = null;
            OnEntityWillBeDestroyed?.Invoke(this, entity);
            tEntity.InternalDestroy();
            OnEntityDestroyed?.Invoke(this, entity);

            if (tEntity.retainCount == 1)
            {
                // Only the context holds it: it can go straight back to the reusable stack.
                tEntity.OnEntityReleased -= _cachedEntityReleased;
                tEntity.Release(this);
                tEntity.RemoveAllOnEntityReleasedHandlers();
                _reusableEntities.Push(tEntity);
            }
            else
            {
                // Someone else (a collector, a reactive system) still holds it: reuse waits for its release.
                _retainedEntities.Add(tEntity);
                tEntity.Release(this);
            }
        }

        void OnEntityReleased(IEntity entity)
        {
            if (entity.isEnabled)
                throw new EntitasException("Entity " + entity + " was released while still enabled!", "Destroy the entity through its context.");
            var tEntity = (TEntity)entity;
            tEntity.RemoveAllOnEntityReleasedHandlers();
            _retainedEntities.Remove(tEntity);
            _reusableEntities.Push(tEntity);
        }

        public override string ToString() => _contextInfo != null ? _contextInfo.name : GetType().Name;
    }
}
