// Stand-in for the engine library: its service locator (factories per type; shared or new instances), in which the engine UI's file dialog and error message box are registered.
using System;
using System.Collections.Generic;

namespace ViDi2.Common.Utilities
{
    public sealed class ServiceLocator
    {
        private readonly object _lock = new object();
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();
        private readonly Dictionary<Type, object> _existing = new Dictionary<Type, object>();

        private ServiceLocator() { }

        public static bool IsInitialized => Instance != null;

        /// <summary>Null until the suite's locator is initialized.</summary>
        public static ServiceLocator Instance { get; private set; }

        /// <summary>Creates the locator once, with the engine UI's file dialog and error message box registered.</summary>
        internal static void Initialize()
        {
            if (Instance != null) return;
            Instance = new ServiceLocator();
            Instance.Register<UI.IOpenFileDialog>(() => new UI.OpenFileDialogService());
            Instance.Register<UI.IErrorMessageBoxService>(() => new UI.ErrorMessageBoxService());
        }

        /// <summary>Registers (or replaces) the factory of <typeparamref name="T"/>; a shared instance made earlier is dropped.</summary>
        public void Register<T>(Func<T> factory)
        {
            if (factory == null) throw new InvalidArgumentException("The factory is null.");
            lock (_lock)
            {
                _factories[typeof(T)] = () => factory();
                _existing.Remove(typeof(T));
            }
        }

        /// <summary>A new instance from the registered factory on every call.</summary>
        public T GetNewInstance<T>()
        {
            Func<object> factory;
            lock (_lock)
            {
                if (!_factories.TryGetValue(typeof(T), out factory))
                    throw new InvalidOperationException($"No service of type {typeof(T).FullName} is registered.");
            }
            return (T)factory();
        }

        /// <summary>The one shared instance of <typeparamref name="T"/>, made by its factory on the first request.</summary>
        public T GetExistingInstance<T>()
        {
            lock (_lock)
            {
                if (!_factories.ContainsKey(typeof(T)))
                    throw new InvalidOperationException($"No service of type {typeof(T).FullName} is registered.");
                return GetOrCreate<T>();
            }
        }

        /// <summary>As GetExistingInstance, but default(T) when nothing is registered.</summary>
        public T GetExistingInstanceOrDefault<T>()
        {
            lock (_lock)
            {
                return _factories.ContainsKey(typeof(T)) ? GetOrCreate<T>() : default(T);
            }
        }

        private T GetOrCreate<T>()
        {
            // A factory that gave null is asked again next time.
            if (!_existing.TryGetValue(typeof(T), out var instance) || instance == null)
            {
                instance = _factories[typeof(T)]();
                _existing[typeof(T)] = instance;
            }
            return (T)instance;
        }
    }
}

namespace ViDi2.UI
{
    public static class ViDiSuiteServiceLocator
    {
        /// <summary>Creates the engine's service locator (once) and so sets ServiceLocator.IsInitialized.</summary>
        public static void Initialize() => Common.Utilities.ServiceLocator.Initialize();
    }
}
