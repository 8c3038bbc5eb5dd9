// Replacement for Entitas' entity: holds components by index, reuses them through the context's pools, counts its owners and reports every change.
using System;
using System.Collections.Generic;

namespace Entitas
{
    public interface IComponent
    {
    }

    public delegate void EntityComponentChanged(IEntity entity, int index, IComponent component);
    public delegate void EntityComponentReplaced(IEntity entity, int index, IComponent previousComponent, IComponent newComponent);
    public delegate void EntityEvent(IEntity entity);

    public interface IAERC
    {
        int retainCount { get; }
        void Retain(object owner);
        void Release(object owner);
    }

    /// <summary>Counts owners one by one, so a double retain or a release by a stranger is caught.</summary>
    public sealed class SafeAERC : IAERC
    {
        readonly IEntity _entity;
        readonly HashSet<object> _owners = new HashSet<object>();

        public SafeAERC(IEntity entity)
        {
            _entity = entity;
        }

        public int retainCount => _owners.Count;

        public void Retain(object owner)
        {
            if (!_owners.Add(owner))
                throw new EntitasException("Entity " + _entity + " is already retained by " + owner + "!", "An owner may retain an entity only once.");
        }

        public void Release(object owner)
        {
            if (!_owners.Remove(owner))
                throw new EntitasException("Entity " + _entity + " is not retained by " + owner + "!", "An owner may release only an entity it retained.");
        }
    }

    public interface IEntity
    {
        event EntityComponentChanged OnComponentAdded;
        event EntityComponentChanged OnComponentRemoved;
        event EntityComponentReplaced OnComponentReplaced;
        event EntityEvent OnEntityReleased;
        event EntityEvent OnDestroyEntity;

        int creationIndex { get; }
        bool isEnabled { get; }
        ContextInfo contextInfo { get; }
        int retainCount { get; }

        void Initialize(int creationIndex, int totalComponents, Stack<IComponent>[] componentPools, ContextInfo contextInfo, IAERC aerc);
        void Reactivate(int creationIndex);
        void AddComponent(int index, IComponent component);
        void RemoveComponent(int index);
        void ReplaceComponent(int index, IComponent component);
        IComponent GetComponent(int index);
        bool HasComponent(int index);
        bool HasComponents(int[] indices);
        bool HasAnyComponent(int[] indices);
        Stack<IComponent> GetComponentPool(int index);
        IComponent CreateComponent(int index, Type type);
        void Retain(object owner);
        void Release(object owner);
        void Destroy();
        void InternalDestroy();
        void RemoveAllOnEntityReleasedHandlers();
    }

    public class Entity : IEntity
    {
        public event EntityComponentChanged OnComponentAdded;
        public event EntityComponentChanged OnComponentRemoved;
        public event EntityComponentReplaced OnComponentReplaced;
        public event EntityEvent OnEntityReleased;
        public event EntityEvent OnDestroyEntity;

        int _creationIndex;
        bool _isEnabled;
        IComponent[] _components;
        Stack<IComponent>[] _componentPools;
        ContextInfo _contextInfo;
        IAERC _aerc;

        public int creationIndex => _creationIndex;
        public bool isEnabled => _isEnabled;
        public ContextInfo contextInfo => _contextInfo;
        public int retainCount => _aerc.retainCount;

        /// <summary>
        /// When contextInfo is null this stub keeps it null, so error messages and ToString fall
        /// back to index numbers; Entitas builds a default context info in that case.
        /// </summary>
        public void Initialize(int creationIndex, int totalComponents, Stack<IComponent>[] componentPools, ContextInfo contextInfo = null, IAERC aerc = null)
        {
            _components = new IComponent[totalComponents];
            _componentPools = componentPools;
            _contextInfo = contextInfo;
            _aerc = aerc ?? new SafeAERC(this);
            Reactivate(creationIndex);
        }

        public void Reactivate(int creationIndex)
        {
            _creationIndex = creationIndex;
            _isEnabled = true;
        }

        public void AddComponent(int index, IComponent component)
        {
            // Every error in this stub is a plain EntitasException. Entitas throws its own
            // subclasses of it, such as one for an entity that is not enabled or one that already
            // has the component, so a catch for one of those types never fires here.
            if (!_isEnabled)
                throw new EntitasException("Cannot add component '" + NameOf(index) + "' to " + this + "!", "The entity is already destroyed.");
            if (HasComponent(index))
                throw new EntitasException("Cannot add component '" + NameOf(index) + "' to " + this + "!", "The entity already has it; use Replace instead.");
            _components[index] = component;
            OnComponentAdded?.Invoke(this, index, component);
        }

        public void RemoveComponent(int index)
        {
            if (!_isEnabled)
                throw new EntitasException("Cannot remove component '" + NameOf(index) + "' from " + this + "!", "The entity is already destroyed.");
            if (!HasComponent(index))
                throw new EntitasException("Cannot remove component '" + NameOf(index) + "' from " + this + "!", "The entity does not have it; check with Has first.");
            Swap(index, null);
        }

        /// <summary>Adds the component when absent, swaps it in when present, removes it when null.</summary>
        public void ReplaceComponent(int index, IComponent component)
        {
            if (!_isEnabled)
                throw new EntitasException("Cannot replace component '" + NameOf(index) + "' on " + this + "!", "The entity is already destroyed.");
            if (HasComponent(index))
                Swap(index, component);
            else if (component != null)
                AddComponent(index, component);
        }

        void Swap(int index, IComponent replacement)
        {
            var previous = _components[index];
            if (replacement != null)
            {
                _components[index] = replacement;
                // The previous component goes back to the pool only once every listener has seen it.
                OnComponentReplaced?.Invoke(this, index, previous, replacement);
                if (replacement != previous)
                    GetComponentPool(index).Push(previous);
            }
            else
            {
                _components[index] = null;
                OnComponentRemoved?.Invoke(this, index, previous);
                GetComponentPool(index).Push(previous);
            }
        }

        /// <summary>Asking for a component the entity lacks is an error: callers check with Has first.</summary>
        public IComponent GetComponent(int index)
        {
            var component = _components[index];
            if (component == null)
                throw new EntitasException("Cannot get component '" + NameOf(index) + "' from " + this + "!", "The entity does not have it; check with Has first.");
            return component;
        }

        public bool HasComponent(int index) => _components[index] != null;

        public bool HasComponents(int[] indices)
        {
            foreach (var index in indices)
                if (_components[index] == null)
                    return false;
            return true;
        }

        public bool HasAnyComponent(int[] indices)
        {
            foreach (var index in indices)
                if (_components[index] != null)
                    return true;
            return false;
        }

        void RemoveAllComponents()
        {
            for (int i = 0; i < _components.Length; i++)
                if (_components[i] != null)
                    Swap(i, null);
        }

        public Stack<IComponent> GetComponentPool(int index)
        {
            return _componentPools[index] ?? (_componentPools[index] = new Stack<IComponent>());
        }

        /// <summary>A pooled instance still holds its old values: the caller sets every field.</summary>
        public IComponent CreateComponent(int index, Type type)
        {
            var pool = GetComponentPool(index);
            return pool.Count > 0 ? pool.Pop() : (IComponent)Activator.CreateInstance(type);
        }

        public void Retain(object owner) => _aerc.Retain(owner);

        public void Release(object owner)
        {
            _aerc.Release(owner);
            if (_aerc.retainCount == 0)
                OnEntityReleased?.Invoke(this);
        }

        /// <summary>Asks the owning context to destroy this entity.</summary>
        public void Destroy()
        {
            if (!_isEnabled)
                throw new EntitasException("Cannot destroy " + this + "!", "The entity is already destroyed.");
            OnDestroyEntity?.Invoke(this);
        }

        /// <summary>Called by the context: strips the components and disables the entity.</summary>
        public void InternalDestroy()
        {
            _isEnabled = false;
            RemoveAllComponents();
            OnComponentAdded = null;
            OnComponentRemoved = null;
            OnComponentReplaced = null;
            OnDestroyEntity = null;
        }

        public void RemoveAllOnEntityReleasedHandlers()
        {
            OnEntityReleased = null;
        }

        string NameOf(int index)
        {
            var names = _contextInfo?.componentNames;
            return names != null && index < names.Length ? names[index] : index.ToString();
        }

        public override string ToString()
        {
            var names = new List<string>();
            if (_components != null)
                for (int i = 0; i < _components.Length; i++)
                    if (_components[i] != null)
                        names.Add(NameOf(i));
            return "Entity_" + _creationIndex + "(" + string.Join(", ", names) + ")";
        }
    }

    public class EntitasException : Exception
    {
        public EntitasException(string message, string hint) : base(hint != null ? message + "\n" + hint : message)
        {
        }
    }
}
