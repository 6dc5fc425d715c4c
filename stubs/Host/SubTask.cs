// Stand-in for the host's SDK: sub tasks (a sequence of linked blocks that the host runs), links and in/out blocks.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Internal.Serialization;
using Cognex.Designer.Sequences.Internal.Blocks;

namespace Cognex.Designer.Sequences.Internal
{
    public class SubTaskInOutBlockPin : Pin
    {
        public SubTaskInOutBlockPin(string name, Type type, IBlock parent) : base(name, type, parent) { }
    }

    /// <summary>A link from a block's output pin to another block's input pin; the host copies the value along it, converting where the types differ.</summary>
    public class SequenceLink : IProjectComponent, IExportable
    {
        private readonly string[] _names;

        public SequenceLink(IBlock source, Pin sourcePin, IBlock destination, Pin destinationPin)
        {
            Source = source; SourcePin = sourcePin; Destination = destination; DestinationPin = destinationPin;
        }

        internal SequenceLink(ProjectContent content)
        {
            _names = new[] { "Source", "SourcePin", "Destination", "DestinationPin" }.Select(k => (string)content.Content[k]).ToArray();
        }

        public IBlock Source { get; private set; }
        public IBlock Destination { get; private set; }
        public Pin SourcePin { get; private set; }
        public Pin DestinationPin { get; private set; }
        public string SourceName => Source?.Name;
        public string DestinationName => Destination?.Name;
        public string DestinationPath => DestinationPin?.Name;
        public string Name => SourceName + "." + SourcePin?.Name + " -> " + DestinationName + "." + DestinationPath;

        /// <summary>Finds the blocks and pins of a link read back from saved content.</summary>
        internal void Resolve(SubTask owner)
        {
            if (_names == null || Source != null)
                return;
            Source = owner.ChildComponents.OfType<IBlock>().First(b => b.Name == _names[0]);
            Destination = owner.ChildComponents.OfType<IBlock>().First(b => b.Name == _names[2]);
            SourcePin = Source.Outputs[_names[1]];
            DestinationPin = Destination.Inputs[_names[3]];
        }

        internal void Transfer()
        {
            DestinationPin.Value = PinValueConverters.Convert(SourcePin.Value, DestinationPin.Type);
        }

        public ProjectContent Export(ExportContext context)
        {
            var content = new ProjectContent { ContentTypeId = ProjectContentFactories.TypeId(GetType()) };
            content.Content["Source"] = SourceName;
            content.Content["SourcePin"] = SourcePin.Name;
            content.Content["Destination"] = DestinationName;
            content.Content["DestinationPin"] = DestinationPath;
            return content;
        }
    }

    /// <summary>The value conversions that the plug-ins bring (their TypeConverter classes), applied where a link joins pins of different types.</summary>
    public static class PinValueConverters
    {
        private static readonly List<TypeConverter> _converters = new List<TypeConverter>();

        public static void Add(TypeConverter converter)
        {
            lock (_converters) _converters.Add(converter);
        }

        public static object Convert(object value, Type destinationType)
        {
            if (value == null || destinationType == null || destinationType.IsInstanceOfType(value))
                return value;
            lock (_converters)
                foreach (var converter in _converters)
                    if (converter.CanConvertFrom(value.GetType()) && converter.CanConvertTo(destinationType))
                        return converter.ConvertFrom(value);
            throw new InvalidCastException("No conversion from " + value.GetType().Name + " to " + destinationType.Name);
        }
    }

    /// <summary>What the host's sequence editor edits.</summary>
    public abstract class Sequence { }

    /// <summary>
    /// A sequence of blocks. Execute runs ExecutionBegin, then each block once its upstream blocks ran (values copied
    /// along the links; a failing block is marked Error and the others go on), then ExecutionEnd.
    /// </summary>
    public abstract class SubTask : Sequence, IBlock, IApplicationComponent, IHandleOwner, IProjectComponentContainer, IExportable, IInternalObjectAccess, INotifyPropertyChanged
    {
        private readonly List<IProjectComponent> _children = new List<IProjectComponent>();
        private string _name;

        protected SubTask(IRegister register) { }

        public PinCollection Inputs { get; } = new PinCollection();
        public PinCollection Outputs { get; } = new PinCollection();
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        /// <summary>The children as they are when enumerated (a query over it sees later additions and removals).</summary>
        public IEnumerable<IProjectComponent> ChildComponents => CurrentChildren();
        public SubTask Instance => this;
        public ComponentHandle Handle { get; private set; }
        ComponentHandle IHandleOwner.Handle { get => Handle; set => Handle = value; }

        public string Name
        {
            get => _name;
            set
            {
                if (_name == value)
                    return;
                _name = value;
                if (Handle != null)
                    Host.Register.RenameComponent(this, value);
                OnPropertyChanged(nameof(Name));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual void CompleteInitialization() { }
        protected virtual void ExecutionBegin()
        {
            var inputs = ChildComponents.OfType<InputsBlock>().SingleOrDefault();
            if (inputs == null)
                return;
            inputs.SyncPins();
            foreach (var pin in Inputs)
                inputs.Outputs[pin.Key].Value = pin.Value.Value;
        }
        protected virtual void ExecutionEnd() { }
        protected virtual void OnRegisterComplete() { }
        protected virtual void OnAddChild(IProjectComponent component) { }
        protected virtual void OnRemoveChild(IProjectComponent component) { }
        public virtual bool CanExport() => true;

        public virtual bool CanContain(Type childType)
        {
            var required = (RequiredContainerAttribute)Attribute.GetCustomAttribute(childType, typeof(RequiredContainerAttribute), true);
            return required == null || required.ContainerType.IsInstanceOfType(this);
        }

        public virtual InputsBlock GetInputsBlock()
        {
            var result = ChildComponents.OfType<InputsBlock>().SingleOrDefault();
            if (result == null)
                AddChild(result = (InputsBlock)SequenceService.CreateBlock(typeof(InputsBlock), this, 0, 0, "Inputs"));
            return result;
        }

        public virtual OutputsBlock GetOutputsBlock()
        {
            var result = ChildComponents.OfType<OutputsBlock>().SingleOrDefault();
            if (result == null)
                AddChild(result = (OutputsBlock)SequenceService.CreateBlock(typeof(OutputsBlock), this, 0, 0, "Outputs"));
            return result;
        }

        internal void HostRegisterComplete() => OnRegisterComplete();

        public void AddChild(IProjectComponent component)
        {
            if (component is Block block)
            {
                block.Parent = this;
                if (block.Name == null)
                    block.Name = UniqueChildName(block.GetType().Name);
            }
            (component as SequenceLink)?.Resolve(this);
            (component as INotifyProjectComponent)?.Adding();
            _children.Add(component);
            if (component is IApplicationComponent)
                Host.Register.RegisterComponent(component, component.Name, Handle == null ? null : this);
            OnAddChild(component);
            (component as INotifyProjectComponent)?.Added();
            if (component is Block added)
            {
                added.HostCompleteLoading();
                added.HostRegisterComplete();
            }
        }

        public void RemoveChild(IProjectComponent component)
        {
            if (component is IBlock block)
                foreach (var link in _children.OfType<SequenceLink>().Where(l => l.Source == block || l.Destination == block).ToList())
                    RemoveChild(link);
            (component as INotifyProjectComponent)?.Removing();
            _children.Remove(component);
            Host.Register.UnregisterComponent(component);
            OnRemoveChild(component);
            (component as INotifyProjectComponent)?.Removed();
            if (component is Block removed)
                removed.Parent = null;
        }

        /// <summary>Links two pins; with verifyOnly only tells whether the link may be made. An existing identical link is kept.</summary>
        public bool AddLink(IBlock source, string sourcePin, IBlock destination, string destinationPin, bool verifyOnly)
        {
            if (source == null || destination == null || !source.Outputs.ContainsKey(sourcePin) || !destination.Inputs.ContainsKey(destinationPin))
                return false;
            var from = source.Outputs[sourcePin];
            var to = destination.Inputs[destinationPin];
            if (to is IPinAccessControl access && !access.CanConnectLink(from))
                return false;
            if (verifyOnly || _children.OfType<SequenceLink>().Any(l => l.SourcePin == from && l.DestinationPin == to))
                return true;
            foreach (var old in _children.OfType<SequenceLink>().Where(l => l.DestinationPin == to).ToList())
                RemoveChild(old);
            AddChild(new SequenceLink(source, from, destination, to));
            return true;
        }

        /// <summary>Lays the blocks out left to right in the order they run.</summary>
        public void ReArrange()
        {
            double x = 0;
            foreach (var block in ExecutionOrder())
            {
                block.OffsetX = x;
                x += 250.0;
            }
        }

        public void Execute()
        {
            ExecutionBegin();
            foreach (var block in ExecutionOrder().OfType<Block>())
            {
                foreach (var link in _children.OfType<SequenceLink>().Where(l => l.Destination == block))
                    link.Transfer();
                try
                {
                    block.Execute();
                }
                catch (Exception)
                {
                    // The block's status holds the failure.
                }
            }
            ExecutionEnd();
        }

        private List<IBlock> ExecutionOrder()
        {
            var blocks = _children.OfType<IBlock>().ToList();
            var links = _children.OfType<SequenceLink>().ToList();
            var order = new List<IBlock>();
            while (blocks.Count > 0)
            {
                var ready = blocks.FirstOrDefault(b => links.All(l => l.Destination != b || !blocks.Contains(l.Source))) ?? blocks[0];
                order.Add(ready);
                blocks.Remove(ready);
            }
            return order;
        }

        private IEnumerable<IProjectComponent> CurrentChildren()
        {
            foreach (var child in _children.ToArray())
                yield return child;
        }

        private string UniqueChildName(string root)
        {
            var i = 1;
            while (_children.Any(c => c.Name == root + i))
                i++;
            return root + i;
        }

        public virtual ProjectContent Export(ExportContext context) => ProjectContentFactories.SavedContent(this);

        public virtual void Adding() { }
        public virtual void Added() { }
        public virtual void Removing() { }
        public virtual void Removed() { }
        public virtual object GetInternalObject() => this;
    }
}

namespace Cognex.Designer.Sequences.Internal.Blocks
{
    /// <summary>The block that stands for the sub task's own inputs or outputs inside it.</summary>
    public abstract class SubTaskInOutBlock : ConfigurableBlock
    {
        public override void Added() => SyncPins();

        /// <summary>The inputs block offers the sub task's input pins as its outputs.</summary>
        internal virtual void SyncPins() { }
    }

    public class InputsBlock : SubTaskInOutBlock
    {
        internal override void SyncPins()
        {
            if (Parent is IBlock owner)
                foreach (var pin in owner.Inputs)
                    if (!Outputs.ContainsKey(pin.Key))
                        Outputs.Add(pin.Key, new Pin(pin.Key, pin.Value.Type, this));
        }
    }

    public class OutputsBlock : SubTaskInOutBlock { }
}
