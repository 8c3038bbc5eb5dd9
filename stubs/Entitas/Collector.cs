// Replacement for Entitas' collector: gathers (and retains) the entities that entered or left its groups until a reactive system takes them.
using System.Collections.Generic;

namespace Entitas
{
    public enum GroupEvent : byte
    {
        Added,
        Removed,
        AddedOrRemoved
    }

    public struct TriggerOnEvent<TEntity> where TEntity : class, IEntity
    {
        public readonly IMatcher<TEntity> matcher;
        public readonly GroupEvent groupEvent;

        public TriggerOnEvent(IMatcher<TEntity> matcher, GroupEvent groupEvent)
        {
            this.matcher = matcher;
            this.groupEvent = groupEvent;
        }
    }

    public static class TriggerOnEventMatcherExtension
    {
        public static TriggerOnEvent<TEntity> Added<TEntity>(this IMatcher<TEntity> matcher) where TEntity : class, IEntity
            => new TriggerOnEvent<TEntity>(matcher, GroupEvent.Added);

        public static TriggerOnEvent<TEntity> Removed<TEntity>(this IMatcher<TEntity> matcher) where TEntity : class, IEntity
            => new TriggerOnEvent<TEntity>(matcher, GroupEvent.Removed);

        public static TriggerOnEvent<TEntity> AddedOrRemoved<TEntity>(this IMatcher<TEntity> matcher) where TEntity : class, IEntity
            => new TriggerOnEvent<TEntity>(matcher, GroupEvent.AddedOrRemoved);
    }

    public static class ContextExtension
    {
        /// <summary>The entities of the matcher's group, as the group's shared array.</summary>
        public static TEntity[] GetEntities<TEntity>(this IContext<TEntity> context, IMatcher<TEntity> matcher) where TEntity : class, IEntity
            => context.GetGroup(matcher).GetEntities();
    }

    public static class CollectorContextExtension
    {
        /// <summary>A collector of the entities that enter the matcher's group.</summary>
        public static ICollector<TEntity> CreateCollector<TEntity>(this IContext<TEntity> context, IMatcher<TEntity> matcher) where TEntity : class, IEntity
            => context.CreateCollector(matcher.Added());

        public static ICollector<TEntity> CreateCollector<TEntity>(this IContext<TEntity> context, params TriggerOnEvent<TEntity>[] triggers) where TEntity : class, IEntity
        {
            var groups = new IGroup<TEntity>[triggers.Length];
            var groupEvents = new GroupEvent[triggers.Length];
            for (int i = 0; i < triggers.Length; i++)
            {
                groups[i] = context.GetGroup(triggers[i].matcher);
                groupEvents[i] = triggers[i].groupEvent;
            }
            return new Collector<TEntity>(groups, groupEvents);
        }
    }

    public interface ICollector<TEntity> where TEntity : class, IEntity
    {
        int count { get; }
        HashSet<TEntity> collectedEntities { get; }
        void Activate();
        void Deactivate();
        void ClearCollectedEntities();
    }

    public class Collector<TEntity> : ICollector<TEntity> where TEntity : class, IEntity
    {
        readonly HashSet<TEntity> _collectedEntities = new HashSet<TEntity>();
        readonly IGroup<TEntity>[] _groups;
        readonly GroupEvent[] _groupEvents;
        readonly GroupChanged<TEntity> _addEntity;

        /// <summary>Starts active.</summary>
        public Collector(IGroup<TEntity>[] groups, GroupEvent[] groupEvents)
        {
            // Entitas throws when groups and groupEvents differ in length. This stub takes them as
            // given, so a shorter groupEvents makes Activate fail with an index error, and extra
            // entries are ignored.
            _groups = groups;
            _groupEvents = groupEvents;
            _addEntity = AddEntity;
            Activate();
        }

        public int count => _collectedEntities.Count;
        public HashSet<TEntity> collectedEntities => _collectedEntities;

        public void Activate()
        {
            for (int i = 0; i < _groups.Length; i++)
            {
                var group = _groups[i];
                // Unsubscribing first keeps a second Activate from collecting twice.
                group.OnEntityAdded -= _addEntity;
                group.OnEntityRemoved -= _addEntity;
                if (_groupEvents[i] != GroupEvent.Removed)
                    group.OnEntityAdded += _addEntity;
                if (_groupEvents[i] != GroupEvent.Added)
                    group.OnEntityRemoved += _addEntity;
            }
        }

        /// <summary>Stops collecting and drops what was collected.</summary>
        public void Deactivate()
        {
            foreach (var group in _groups)
            {
                group.OnEntityAdded -= _addEntity;
                group.OnEntityRemoved -= _addEntity;
            }
            ClearCollectedEntities();
        }

        public void ClearCollectedEntities()
        {
            foreach (var entity in _collectedEntities)
                entity.Release(this);
            _collectedEntities.Clear();
        }

        void AddEntity(IGroup<TEntity> group, TEntity entity, int index, IComponent component)
        {
            if (_collectedEntities.Add(entity))
                entity.Retain(this);
        }
    }
}
