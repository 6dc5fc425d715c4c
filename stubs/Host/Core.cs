// Stand-in for the host's SDK: the core component model (handles, lifecycle, properties, attributes, references).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cognex.Designer.Core.Internal;

namespace Cognex.Designer.Core
{
    /// <summary>Name of a registered component: the owner's handle name, a dot, then the component's own name.</summary>
    public class ComponentHandle
    {
        private static int _next;
        public ComponentHandle(string name) { Name = name; Ptr = new IntPtr(System.Threading.Interlocked.Increment(ref _next)); }
        public string Name { get; internal set; }
        public IntPtr Ptr { get; }
    }

    public interface INotifyProjectComponent
    {
        void Adding();
        void Added();
        void Removing();
        void Removed();
    }

    public interface IApplicationComponent : INotifyProjectComponent
    {
        ComponentHandle Handle { get; }
    }

    public interface IInternalObjectAccess
    {
        object GetInternalObject();
    }

    public interface IProjectComponent
    {
        string Name { get; }
    }

    public interface IProjectComponentContainer
    {
        IEnumerable<IProjectComponent> ChildComponents { get; }
    }

    public interface IExportable
    {
        ProjectContent Export(ExportContext context);
    }

    public interface IInitialization
    {
        bool Initialize();
    }

    /// <summary>The saved form of a component: its type and its named values.</summary>
    public class ProjectContent
    {
        public string ContentTypeId { get; set; }
        public Dictionary<string, object> Content { get; set; } = new Dictionary<string, object>();
    }

    public class ExportContext
    {
        public ExportContext(IEnumerable<IExportable> exportables = null)
        {
            Exportables = new List<IExportable>(exportables ?? Enumerable.Empty<IExportable>());
        }
        public ICollection<IExportable> Exportables { get; }
    }

    public class NameChangedEventArgs : EventArgs
    {
        public NameChangedEventArgs(string previousName, string newName) { PreviousName = previousName; NewName = newName; }
        public string PreviousName { get; }
        public string NewName { get; }
    }

    public interface ICustomProperty
    {
        string Category { get; }
        ICustomProperty[] ChildProperties { get; }
        string Description { get; }
        object DevelopmentModeValue { get; }
        string DisplayName { get; }
        object[] EditorOptions { get; }
        string EditorType { get; }
        bool IsBindable { get; }
        bool IsEditable { get; }
        bool IsExpandable { get; }
        bool IsReadOnly { get; }
        string Name { get; }
        int Order { get; }
        object Owner { get; }
        ICustomProperty Parent { get; set; }
        string Path { get; }
        Type Type { get; }
        object Value { get; set; }
        event EventHandler ValueChanged;
        event EventHandler ChildPropertiesChanged;
        event EventHandler DisplayNameChanged;
        event EventHandler ReadOnlyChanged;
        ICustomProperty ChildProperty(string name);
    }

    public interface IDynamicPropertyProvider
    {
        event EventHandler<EventArgs> PropertyListChanged;
        bool ContainsProperty(string propertyName);
        ICustomProperty GetProperty(string propertyName);
        ICustomProperty[] GetProperties();
    }

    /// <summary>
    /// Follows the component registered under Address: Source is looked up on each read; the events
    /// relay the device's connection changes and its renames (Address then follows the new name).
    /// </summary>
    public class Reference<T>
    {
        private string _address;
        private Devices.Device _watched;

        public Reference(object owner)
        {
            Host.Register.ComponentRenamed += (s, e) =>
            {
                if (_address != null && e.PreviousName == _address)
                {
                    _address = e.NewName;
                    NameChanged?.Invoke(this, e);
                }
            };
            Host.Register.ComponentAdded += (s, e) => Watch();
        }

        public string Address
        {
            get => _address;
            set { _address = value; Watch(); }
        }

        public T Source => _address != null && Host.Register.GetComponent(_address) is T source ? source : default(T);

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event EventHandler<NameChangedEventArgs> NameChanged;

        private void Watch()
        {
            var device = Source as Devices.Device;
            if (device == _watched)
                return;
            if (_watched != null)
            {
                _watched.Connected -= OnConnected;
                _watched.Disconnected -= OnDisconnected;
            }
            _watched = device;
            if (_watched != null)
            {
                _watched.Connected += OnConnected;
                _watched.Disconnected += OnDisconnected;
            }
        }

        private void OnConnected(object sender, EventArgs e) => Connected?.Invoke(this, e);
        private void OnDisconnected(object sender, EventArgs e) => Disconnected?.Invoke(this, e);
    }

    /// <summary>The host's system log; the stand-in traces its lines.</summary>
    public static class SystemLog
    {
        public static void Write(string message) => System.Diagnostics.Trace.WriteLine(message);
    }

    public enum ApplicationLayer { ApplicationService, Hardware }

    [AttributeUsage(AttributeTargets.All)]
    public class SavedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.All)]
    public class PublishedAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class TypeNameAttribute : Attribute
    {
        public TypeNameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class LayerAttribute : Attribute
    {
        public LayerAttribute(ApplicationLayer layer, double priority = 0) { Layer = layer; Priority = priority; }
        public ApplicationLayer Layer { get; }
        public double Priority { get; }
    }

    /// <summary>Base of the attributes whose text is a resource key of a resources class (or plain text).</summary>
    public abstract class LocalizedAttribute : Attribute
    {
        protected LocalizedAttribute(Type resourceType, string key) { ResourceType = resourceType; Key = key; }
        public Type ResourceType { get; }
        public string Key { get; }

        /// <summary>The resource text, read through the class's static ResourceManager property; the key itself when there is none.</summary>
        public string Text
        {
            get
            {
                var manager = ResourceType?.GetProperty("ResourceManager", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)
                    ?.GetValue(null) as System.Resources.ResourceManager;
                return manager?.GetString(Key) ?? Key;
            }
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DisplayNameAttribute : LocalizedAttribute
    {
        public DisplayNameAttribute(string name) : base(null, name) { }
        public DisplayNameAttribute(Type resourceType, string key) : base(resourceType, key) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class DescriptionAttribute : LocalizedAttribute
    {
        public DescriptionAttribute(string description) : base(null, description) { }
        public DescriptionAttribute(Type resourceType, string key) : base(resourceType, key) { }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class CategoryAttribute : LocalizedAttribute
    {
        public CategoryAttribute(Type resourceType, string key) : base(resourceType, key) { }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TypeEditorAttribute : Attribute
    {
        public TypeEditorAttribute(string editorType, params object[] options) { EditorType = editorType; Options = options; }
        public string EditorType { get; }
        public object[] Options { get; }
    }
}
