// Stand-in for the host's SDK: blocks, pins and their attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Internal.Serialization;

namespace Cognex.Designer.Sequences
{
    public interface IBlock : IProjectComponent
    {
        PinCollection Inputs { get; }
        PinCollection Outputs { get; }
        double OffsetX { get; set; }
        double OffsetY { get; set; }
    }

    public interface IPinAccessControl
    {
        bool CanAssignToTag();
        bool CanConnectLink(Pin inputPin);
        bool CanDelete();
        bool CanDisconnectLink(Pin connectedPin);
        bool CanDisconnectTag();
        bool CanEdit();
    }

    public class Pin
    {
        public Pin() { }

        public Pin(string name, Type type, IBlock parent)
        {
            Name = name;
            Type = type;
            Parent = parent;
        }

        public string Name { get; set; }
        public Type Type { get; set; }
        public bool IsInput { get; set; }
        public IBlock Parent { get; set; }
        public int Index { get; set; }
        public object Value { get; set; }
    }

    public class GenericPin<T> : Pin
    {
        public GenericPin() { Type = typeof(T); }

        public new T Value
        {
            get => base.Value is T value ? value : default(T);
            set => base.Value = value;
        }
    }

    /// <summary>A block's pins by name, in the order they were added.</summary>
    public class PinCollection : IEnumerable<KeyValuePair<string, Pin>>
    {
        private readonly List<KeyValuePair<string, Pin>> _pins = new List<KeyValuePair<string, Pin>>();

        public Pin this[string name] => _pins.First(p => p.Key == name).Value;
        public int Count => _pins.Count;
        public bool ContainsKey(string name) => _pins.Any(p => p.Key == name);

        public void Add(string name, Pin pin)
        {
            if (ContainsKey(name))
                throw new ArgumentException("A pin named " + name + " already exists.");
            _pins.Add(new KeyValuePair<string, Pin>(name, pin));
        }

        public bool Remove(string name) => _pins.RemoveAll(p => p.Key == name) > 0;

        public IEnumerator<KeyValuePair<string, Pin>> GetEnumerator() => _pins.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public enum ConfigurationOption { Configurable, Set, Connected, EnabledOptional, DefaultDisabled }

    [AttributeUsage(AttributeTargets.Property)]
    public class BlockPropertyAttribute : Attribute
    {
        public BlockPropertyAttribute() { }
        public BlockPropertyAttribute(ConfigurationOption design, ConfigurationOption run) { Design = design; Run = run; }
        public ConfigurationOption Design { get; }
        public ConfigurationOption Run { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequiredContainerAttribute : Attribute
    {
        public RequiredContainerAttribute(Type containerType) { ContainerType = containerType; }
        public Type ContainerType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class FixedPinConfigurationAttribute : Attribute { }

    public enum ProcessingResult { NotRun, Success, Error }

    public class BlockStatus
    {
        public ProcessingResult Result { get; set; }
        public string Message { get; set; }
    }

    /// <summary>A block whose properties the user configures.</summary>
    public abstract class ConfigurableBlock : Block { }

    /// <summary>A block of a sequence: pins, saved members, and the host's calls into it.</summary>
    public abstract class Block : IBlock, IApplicationComponent, IHandleOwner, IExportable, IInternalObjectAccess, INotifyPropertyChanged
    {
        private string _name;

        public PinCollection Inputs { get; } = new PinCollection();
        public PinCollection Outputs { get; } = new PinCollection();
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        public IProjectComponentContainer Parent { get; internal set; }
        public BlockStatus Status { get; } = new BlockStatus();
        public ComponentHandle Handle { get; private set; }
        ComponentHandle IHandleOwner.Handle { get => Handle; set => Handle = value; }

        /// <summary>The block's own name; renaming a registered block renames its handle and calls OnNameChanged.</summary>
        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                var previous = Handle == null ? null : Host.Register.RenameComponent(this, value);
                if (previous != null)
                    OnNameChanged(this, new NameChangedEventArgs(previous, Handle.Name));
                OnPropertyChanged(nameof(Name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected bool SetBackingField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        protected GenericPin<T> CreateOutputPin<T>(string name)
        {
            var pin = new GenericPin<T> { Name = name, Parent = this, Index = Outputs.Count };
            Outputs.Add(name, pin);
            return pin;
        }

        /// <summary>Runs the block once; its status tells whether it failed.</summary>
        public void Execute()
        {
            try
            {
                ExecuteSequence();
                Status.Result = ProcessingResult.Success;
                Status.Message = null;
            }
            catch (Exception e)
            {
                Status.Result = ProcessingResult.Error;
                Status.Message = e.Message;
                throw;
            }
        }

        protected virtual void ExecuteSequence() { }
        protected virtual void CompleteLoading() { }
        protected virtual void OnRegisterComplete() { }
        protected virtual void OnNameChanged(object sender, NameChangedEventArgs e) { }

        internal void HostCompleteLoading() => CompleteLoading();
        internal void HostRegisterComplete() => OnRegisterComplete();

        public virtual ProjectContent Export(ExportContext context) => ProjectContentFactories.SavedContent(this);

        public virtual void Adding() { }
        public virtual void Added() { }
        public virtual void Removing() { }
        public virtual void Removed() { }
        public virtual object GetInternalObject() => this;
    }

    public static class SequenceService
    {
        /// <summary>Creates a block of the given type, named and placed as given.</summary>
        public static IBlock CreateBlock(Type type, object owner, double offsetX, double offsetY, string name)
        {
            var block = (Block)Activator.CreateInstance(type);
            block.Name = name;
            block.OffsetX = offsetX;
            block.OffsetY = offsetY;
            return block;
        }
    }
}
