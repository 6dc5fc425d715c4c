// Stand-in for the host's SDK: the component register, the static Host entry point and start-up attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.Designer.Core.Tags;

namespace Cognex.Designer.Core.Internal
{
    public interface IRegister
    {
        T[] FindComponents<T>();
        object GetComponent(string name);
        IApplicationComponent GetComponent(IntPtr ptr);
        event EventHandler<ComponentEventArgs> ComponentAdded;
        event EventHandler<ComponentEventArgs> ComponentRemoving;
        void RegisterComponent(object component, string name, IApplicationComponent owner);
    }

    /// <summary>Lets the register give a host base class its handle.</summary>
    internal interface IHandleOwner
    {
        ComponentHandle Handle { get; set; }
    }

    public class ComponentEventArgs : EventArgs
    {
        public ComponentEventArgs(ComponentHandle handle) { Handle = handle; }
        public ComponentHandle Handle { get; }
    }

    /// <summary>Every registered component under its dotted handle name, in registration order.</summary>
    public class ComponentRegister : IRegister
    {
        private readonly List<KeyValuePair<ComponentHandle, object>> _components = new List<KeyValuePair<ComponentHandle, object>>();

        public event EventHandler<ComponentEventArgs> ComponentAdded;
        public event EventHandler<ComponentEventArgs> ComponentRemoving;
        public event EventHandler<NameChangedEventArgs> ComponentRenamed;

        public T[] FindComponents<T>()
        {
            lock (_components)
                return _components.Select(c => c.Value).OfType<T>().ToArray();
        }

        public object GetComponent(string name)
        {
            lock (_components)
                return _components.FirstOrDefault(c => c.Key.Name == name).Value;
        }

        public IApplicationComponent GetComponent(IntPtr ptr)
        {
            lock (_components)
                return _components.FirstOrDefault(c => c.Key.Ptr == ptr).Value as IApplicationComponent;
        }

        public void RegisterComponent(object component, string name, IApplicationComponent owner)
        {
            var handle = new ComponentHandle(owner?.Handle?.Name != null ? owner.Handle.Name + "." + name : name);
            if (component is IHandleOwner named)
                named.Handle = handle;
            lock (_components)
                _components.Add(new KeyValuePair<ComponentHandle, object>(handle, component));
            ComponentAdded?.Invoke(this, new ComponentEventArgs(handle));
        }

        public void UnregisterComponent(object component)
        {
            ComponentHandle handle;
            lock (_components)
                handle = _components.FirstOrDefault(c => c.Value == component).Key;
            if (handle == null)
                return;
            ComponentRemoving?.Invoke(this, new ComponentEventArgs(handle));
            lock (_components)
                _components.RemoveAll(c => c.Key.Name == handle.Name || c.Key.Name.StartsWith(handle.Name + "."));
        }

        /// <summary>Renames a component and everything registered under it; returns its previous handle name.</summary>
        public string RenameComponent(object component, string newName)
        {
            ComponentHandle handle;
            lock (_components)
                handle = _components.FirstOrDefault(c => c.Value == component).Key;
            if (handle == null)
                return null;
            var previous = handle.Name;
            var dot = previous.LastIndexOf('.');
            var full = dot < 0 ? newName : previous.Substring(0, dot + 1) + newName;
            lock (_components)
                foreach (var c in _components.Where(c => c.Key.Name.StartsWith(previous + ".")).ToList())
                    c.Key.Name = full + c.Key.Name.Substring(previous.Length);
            handle.Name = full;
            ComponentRenamed?.Invoke(this, new NameChangedEventArgs(previous, full));
            return previous;
        }
    }

    /// <summary>The host application's register and tags, as the plug-in reaches them.</summary>
    public static class Host
    {
        public static ComponentRegister Register { get; private set; } = new ComponentRegister();
        public static TagManager Tags { get; private set; } = new TagManager();

        /// <summary>Starts from an empty register and tag list (a new host session).</summary>
        public static void Reset()
        {
            Register = new ComponentRegister();
            Tags = new TagManager();
        }
    }

    /// <summary>Thrown by a component that refuses to start; the host reports it and goes on without the component.</summary>
    public class AbortStartupException : Exception
    {
        public AbortStartupException(string message, bool showMessage) : base(message) { ShowMessage = showMessage; }
        public bool ShowMessage { get; }
    }

    /// <summary>A device parameter shown in the host's device editor.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ParameterAttribute : Attribute
    {
        public ParameterAttribute(Type resourceType, int order, string name, string displayKey, Type type, object defaultValue, string editor)
        {
            ResourceType = resourceType; Order = order; Name = name; DisplayKey = displayKey; Type = type; DefaultValue = defaultValue; Editor = editor;
        }
        public Type ResourceType { get; }
        public int Order { get; }
        public string Name { get; }
        public string DisplayKey { get; }
        public Type Type { get; }
        public object DefaultValue { get; }
        public string Editor { get; }
    }
}

namespace Cognex.Designer.Core.Internal.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ManagedAttribute : Attribute { }
}

namespace Cognex.Designer.Core.ObjectModel.Internal
{
    /// <summary>The host's table of data-type names.</summary>
    public static class SystemTypeResolver
    {
        private static readonly Dictionary<string, Type> _types = new Dictionary<string, Type>();

        public static bool IsTypeAvailable(string name)
        {
            lock (_types)
                return _types.ContainsKey(name) || _types.Values.Any(t => t.Name == name);
        }

        public static void Add(string name, Type type)
        {
            lock (_types)
                _types[name] = type;
        }

        /// <summary>The type of a data-type name, or of a project content's type id.</summary>
        public static Type TypeFromName(string name)
        {
            lock (_types)
                return _types.TryGetValue(name, out var type) ? type : Type.GetType(name);
        }
    }
}
