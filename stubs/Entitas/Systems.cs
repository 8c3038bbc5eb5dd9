// Replacement for Entitas' systems: the system interfaces, the Systems container running each phase in the order systems were added, and the reactive system.
using System.Collections.Generic;

namespace Entitas
{
    public interface ISystem
    {
    }

    public interface IInitializeSystem : ISystem
    {
        void Initialize();
    }

    public interface IExecuteSystem : ISystem
    {
        void Execute();
    }

    public interface IFixedExecuteSystem : ISystem
    {
        void FixedExecute();
    }

    public interface ILateExecuteSystem : ISystem
    {
        void LateExecute();
    }

    public interface ICleanupSystem : ISystem
    {
        void Cleanup();
    }

    public interface ITearDownSystem : ISystem
    {
        void TearDown();
    }

    public interface IEnableSystem : ISystem
    {
        void Enable();
    }

    public interface IDisableSystem : ISystem
    {
        void Disable();
    }

    /// <summary>
    /// Entitas' IReactiveSystem also declares Clear, which empties the collector without
    /// deactivating it; this stub has no such member.
    /// </summary>
    public interface IReactiveSystem : IExecuteSystem
    {
        void Activate();
        void Deactivate();
    }

    /// <summary>Runs each phase on the added systems that take part in it, in the order they were added; nested Systems pass every phase on.</summary>
    public class Systems : IInitializeSystem, IExecuteSystem, IFixedExecuteSystem, ILateExecuteSystem, ICleanupSystem, ITearDownSystem, IEnableSystem, IDisableSystem
    {
        protected readonly List<ISystem> _systems = new List<ISystem>();
        protected readonly List<IInitializeSystem> _initializeSystems = new List<IInitializeSystem>();
        protected readonly List<IExecuteSystem> _executeSystems = new List<IExecuteSystem>();
        protected readonly List<IFixedExecuteSystem> _fixedExecuteSystems = new List<IFixedExecuteSystem>();
        protected readonly List<ILateExecuteSystem> _lateExecuteSystems = new List<ILateExecuteSystem>();
        protected readonly List<ICleanupSystem> _cleanupSystems = new List<ICleanupSystem>();
        protected readonly List<ITearDownSystem> _tearDownSystems = new List<ITearDownSystem>();
        protected readonly List<IEnableSystem> _enableSystems = new List<IEnableSystem>();
        protected readonly List<IDisableSystem> _disableSystems = new List<IDisableSystem>();

        public virtual Systems Add(ISystem system)
        {
            _systems.Add(system);
            if (system is IInitializeSystem initialize) _initializeSystems.Add(initialize);
            if (system is IExecuteSystem execute) _executeSystems.Add(execute);
            if (system is IFixedExecuteSystem fixedExecute) _fixedExecuteSystems.Add(fixedExecute);
            if (system is ILateExecuteSystem lateExecute) _lateExecuteSystems.Add(lateExecute);
            if (system is ICleanupSystem cleanup) _cleanupSystems.Add(cleanup);
            if (system is ITearDownSystem tearDown) _tearDownSystems.Add(tearDown);
            if (system is IEnableSystem enable) _enableSystems.Add(enable);
            if (system is IDisableSystem disable) _disableSystems.Add(disable);
            return this;
        }

        public virtual void Initialize()
        {
            foreach (var system in _initializeSystems) system.Initialize();
        }

        public virtual void Execute()
        {
            foreach (var system in _executeSystems) system.Execute();
        }

        public virtual void FixedExecute()
        {
            foreach (var system in _fixedExecuteSystems) system.FixedExecute();
        }

        public virtual void LateExecute()
        {
            foreach (var system in _lateExecuteSystems) system.LateExecute();
        }

        public virtual void Cleanup()
        {
            foreach (var system in _cleanupSystems) system.Cleanup();
        }

        public virtual void TearDown()
        {
            foreach (var system in _tearDownSystems) system.TearDown();
        }

        public virtual void Enable()
        {
            foreach (var system in _enableSystems) system.Enable();
        }

        public virtual void Disable()
        {
            foreach (var system in _disableSystems) system.Disable();
        }

        public void ActivateReactiveSystems()
        {
            foreach (var system in _systems)
            {
                if (system is IReactiveSystem reactive) reactive.Activate();
                if (system is Systems nested) nested.ActivateReactiveSystems();
            }
        }

        /// <summary>Reactive systems stop collecting and drop what they had collected.</summary>
        public void DeactivateReactiveSystems()
        {
            foreach (var system in _systems)
            {
                if (system is IReactiveSystem reactive) reactive.Deactivate();
                if (system is Systems nested) nested.DeactivateReactiveSystems();
            }
        }
    }

    /// <summary>Executes only when its collector gathered entities, and only on those that pass Filter.</summary>
    public abstract class ReactiveSystem<TEntity> : IReactiveSystem where TEntity : class, IEntity
    {
        readonly ICollector<TEntity> _collector;
        readonly List<TEntity> _buffer = new List<TEntity>();

        protected ReactiveSystem(IContext<TEntity> context)
        {
            _collector = GetTrigger(context);
        }

        protected ReactiveSystem(ICollector<TEntity> collector)
        {
            _collector = collector;
        }

        protected abstract ICollector<TEntity> GetTrigger(IContext<TEntity> context);

        protected abstract bool Filter(TEntity entity);

        protected abstract void Execute(List<TEntity> entities);

        public void Activate() => _collector.Activate();

        public void Deactivate() => _collector.Deactivate();

        public void Execute()
        {
            if (_collector.count == 0)
                return;
            foreach (var entity in _collector.collectedEntities)
            {
                if (Filter(entity))
                {
                    // Held until Execute returns, so an entity destroyed meanwhile is not reused under the system.
                    entity.Retain(this);
                    _buffer.Add(entity);
                }
            }
            _collector.ClearCollectedEntities();
            if (_buffer.Count == 0)
                return;
            try
            {
                Execute(_buffer);
            }
            finally
            {
                foreach (var entity in _buffer)
                    entity.Release(this);
                _buffer.Clear();
            }
        }
    }
}
