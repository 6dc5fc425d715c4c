// Stand-in for the host's service locator and its logging.
using System;
using System.Collections.Generic;

namespace Cognex.ServiceLocator
{
    /// <summary>The host's services by type (and optional key).</summary>
    public class Locator
    {
        private readonly Dictionary<string, object> _instances = new Dictionary<string, object>();

        public static Locator Current { get; private set; } = new Locator();

        public static void Reset() => Current = new Locator();

        public void Register<T>(T instance, string key = null) => Register(typeof(T), instance, key);

        public void Register(Type type, object instance, string key = null)
        {
            lock (_instances) _instances[type.FullName + "|" + key] = instance;
        }

        public T GetInstance<T>()
        {
            lock (_instances)
                if (_instances.TryGetValue(typeof(T).FullName + "|", out var instance))
                    return (T)instance;
            throw new InvalidOperationException("No instance of " + typeof(T).Name + " is registered.");
        }

        public T GetInstanceOrDefault<T>(string key = null) => (T)(GetInstanceOrDefault(typeof(T), key) ?? default(T));

        internal object GetInstanceOrDefault(Type type, string key = null)
        {
            lock (_instances)
                return _instances.TryGetValue(type.FullName + "|" + key, out var instance) ? instance : null;
        }
    }
}

namespace Cognex.Diagnostics.Logging
{
    public interface ILogger
    {
        void Error(string message);
        void Trace(string message);
    }

    public static class LogManager
    {
        public static ILogger GetLogger(Type type) => new Logger(type.FullName);
        public static ILogger GetLogger(string name) => new Logger(name);

        private class Logger : ILogger
        {
            private readonly string _name;
            public Logger(string name) { _name = name; }
            public void Error(string message) => System.Diagnostics.Trace.WriteLine(_name + " ERROR " + message);
            public void Trace(string message) => System.Diagnostics.Trace.WriteLine(_name + " " + message);
        }
    }
}
