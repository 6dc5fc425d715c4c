// Stand-in for the host's SDK: tags (named values that the host shows and binds) and the tag list.
using System;
using System.Collections.Generic;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Tags.Internal;

namespace Cognex.Designer.Core.Tags.Internal
{
    public abstract class Tag : IApplicationComponent, IHandleOwner
    {
        protected Tag(IApplicationComponent owner) { Owner = owner; }

        public IApplicationComponent Owner { get; }
        public ComponentHandle Handle { get; private set; }
        ComponentHandle IHandleOwner.Handle { get => Handle; set => Handle = value; }

        /// <summary>Raised with the new value whenever the tag's value changes.</summary>
        public event EventHandler<object> ValueChanged;

        public Type DataType => GetDataType();
        public bool IsConnected => GetIsConnected();
        public bool IsReadOnly => GetIsReadOnly();
        public object GetValue() => GetTagValue();
        public void SetValue(object value) => SetTagValue(value);

        protected abstract Type GetDataType();
        protected abstract bool GetIsConnected();
        protected abstract bool GetIsReadOnly();
        protected abstract object GetTagValue();
        protected abstract void SetTagValue(object value);

        protected void RaiseValueChange(object value) => ValueChanged?.Invoke(this, value);

        public virtual void Adding() { }
        public virtual void Added() { }
        public virtual void Removing() { }
        public virtual void Removed() { }
    }
}

namespace Cognex.Designer.Core.Tags
{
    /// <summary>The host's list of tags.</summary>
    public class TagManager
    {
        private readonly List<Tag> _tags = new List<Tag>();

        public IEnumerable<Tag> Tags
        {
            get { lock (_tags) return _tags.ToArray(); }
        }

        public void AddTag(Tag tag)
        {
            lock (_tags) _tags.Add(tag);
        }
    }
}
