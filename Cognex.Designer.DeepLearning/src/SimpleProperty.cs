/*
 * Describes one typed value for the designer's property grid through ICustomProperty, together
 * with its category, name, description, editor type and order. The constructors write the backing
 * fields directly, so building a property raises no event. After that, the public DisplayName,
 * ReadOnly and Value setters, and the explicit ICustomProperty.Value setter, compare the new value
 * with the stored one before storing it and notifying handlers. Most explicit interface members
 * pass the public properties through, while EditorOptions builds the editor's argument array from
 * Options or Limits.
 */
using System;
using System.Collections.Generic;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.Properties;

namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// A typed property for the designer's property grid. ValueChanged, ReadOnlyChanged and
    /// DisplayNameChanged are raised only when the stored value actually differs.
    /// </summary>
    public class SimpleProperty<T> : ICustomProperty
    {
        /// <summary>
        /// Backs both DisplayName and the explicit ICustomProperty.DisplayName, so the two always
        /// report the same text.
        /// </summary>
        private string _displayName;
        private bool _readOnly;
        /// <summary>
        /// Written only by the constructors and by the ICustomProperty.Value setter, which is also
        /// the path the typed Value setter takes.
        /// </summary>
        private T _value;

        /// <summary>
        /// Every member keeps its default: strings are null, Order is 0, ReadOnly is false, Value
        /// is default(T), and EditorOptions returns null.
        /// </summary>
        public SimpleProperty()
        {
        }

        /// <summary>
        /// Limits, when given, needs at least two entries. EditorOptions reads index 0 as the lower
        /// bound and index 1 as the upper bound.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, int order, T[] limits, T val)
        {
            this.Owner = owner;
            this.Category = category;
            this.Name = name;
            this._displayName = displayName;
            this.Description = description;
            this.EditorType = editorType;
            this.Order = order;
            // The array reference is kept as given, so changing its elements later changes what
            // EditorOptions returns.
            Limits = limits;
            // The field is assigned directly, which skips the equality check and ValueChanged.
            this._value = val;
        }

        /// <summary>
        /// Order stays 0 and ReadOnly stays false with this overload.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, T[] limits, T val)
        {
            this.Owner = owner;
            this.Category = category;
            this.Name = name;
            this._displayName = displayName;
            this.Description = description;
            Limits = limits;
            this._value = val;
            this.EditorType = editorType;
        }

        /// <summary>
        /// This is the only overload that sets both Limits and the read-only flag; Order stays 0.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, T[] limits, T val, bool readOnly)
        {
            this.Owner = owner;
            this.Category = category;
            this.Name = name;
            this._displayName = displayName;
            this.Description = description;
            Limits = limits;
            this._value = val;
            this.EditorType = editorType;
            this._readOnly = readOnly;
        }


        /// <summary>
        /// No limits or options are set here, so EditorOptions returns null unless they are
        /// assigned later.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, T val)
        {
            this.Owner = owner;
            this.Category = category;
            this.Name = name;
            this._displayName = displayName;
            this.Description = description;
            this.EditorType = editorType;
            this._value = val;
        }


        /// <summary>
        /// Neither Limits nor Options is set here, so EditorOptions returns null unless one of them
        /// is assigned later.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, int order, T val)
        {
            this.Owner = owner;
            this.Category = category;
            this.Name = name;
            this._displayName = displayName;
            this.Description = description;
            this.EditorType = editorType;
            this.Order = order;
            this._value = val;
        }

        /// <summary>
        /// Options take precedence over Limits in EditorOptions, even if both are set.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, int order, Object[] options, T val)
        {
            this.Owner = owner;
            this.Category = category;
            this.Name = name;
            this._displayName = displayName;
            this.Description = description;
            this.EditorType = editorType;
            this.Order = order;
            this.Options = options;
            this._value = val;
        }

        /// <summary>
        /// Order stays 0 with this overload.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, Object[] options, T val)
        {
            this.Owner = owner;
            this.Category = category;
            this.Name = name;
            this._displayName = displayName;
            this.Description = description;
            this.EditorType = editorType;
            this.Options = options;
            this._value = val;
        }

        /// <summary>
        /// Chains to the seven-argument constructor, so Order stays 0 and no limits or options are
        /// set.
        /// </summary>
        public SimpleProperty(object owner, string category, string name, string displayName, string description, string editorType, T val, object tag, bool readOnly):this(owner, category, name, displayName, description, editorType, val)
        {
            // Tag is stored as given and exposed only through the public Tag property.
            this.Tag = tag;
            this._readOnly = readOnly;
        }

        public object Owner
        {
            get;
            set;
        }

        public string Category
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Assigning the same text raises no DisplayNameChanged.
        /// </summary>
        public string DisplayName
        {
            get { return this._displayName; }
            set
            {
                // String != compares contents, so null replaced by "" counts as a change and
                // raises the event, while null replaced by null does not.
                if (this._displayName != value)
                {
                    this._displayName = value;
                    // With no subscribers the delegate field is null, so it is checked before
                    // invoking.
                    if (this._displayNameChanged != null)
                    {
                        this._displayNameChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        public string Description
        {
            get;
            set;
        }

        public string EditorType
        {
            get;
            set;
        }

        public int Order
        {
            get;
            set;
        }

        /// <summary>
        /// ReadOnlyChanged fires only on an actual flip of the flag.
        /// </summary>
        public bool ReadOnly
        {
            get { return this._readOnly; }
            set
            {
                // The field is updated before the event, so handlers reading ReadOnly or
                // IsReadOnly see the new flag.
                if (this._readOnly != value)
                {
                    this._readOnly = value;
                    if (this._readOnlyChanged != null)
                        this._readOnlyChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Only the first two elements are read, by EditorOptions; further entries are ignored.
        /// </summary>
        public T[] Limits
        {
            get;
            set;
        }

        /// <summary>
        /// Typed reads and writes go through the interface Value, so they share its equality check
        /// and its ValueChanged notification.
        /// </summary>
        public T Value { get => (T)((ICustomProperty)this).Value; set => ((ICustomProperty)this).Value = value; }

        /// <summary>
        /// Handed to the editor unchanged whenever it is non-null, whatever Limits holds.
        /// </summary>
        public object[] Options
        {
            get;
            set;
        }

        public object Tag
        {
            get;
            set;
        }

        string ICustomProperty.Category
        {
            get { return Category; }
        }

        ICustomProperty[] ICustomProperty.ChildProperties
        {
            // Callers get null rather than an empty array and need to check for it.
            get { return null; }
        }

        /// <summary>
        /// Child properties never exist here, so subscriptions are accepted and discarded.
        /// </summary>
        public event EventHandler ChildPropertiesChanged
        {
            add { }
            remove { }
        }

        ICustomProperty ICustomProperty.ChildProperty(string name)
        {
            throw new NotImplementedException();
        }

        string ICustomProperty.Description
        {
            get { return Description; }
        }

        object ICustomProperty.DevelopmentModeValue
        {
            get { return true; }
        }

        string ICustomProperty.DisplayName
        {
            get { return this._displayName; }
        }

        /// <summary>
        /// Options win over Limits. With Limits {0, 100} the editor receives {0, 100, 1,
        /// "PropertyChanged"}: the two bounds followed by the fixed entries 1 and
        /// "PropertyChanged".
        /// </summary>
        object[] ICustomProperty.EditorOptions
        {
            get
            {
                if (Options != null) return Options;
                // Each bound is boxed from T into object. With a double property and Limits {0.5,
                // 2.0}, the editor receives {0.5, 2.0, 1, "PropertyChanged"}, where the 1 is an
                // int whatever T is.
                if (Limits != null) return new object[] { Limits[0], Limits[1], 1, "PropertyChanged" };
                return null;
            }
        }

        string ICustomProperty.EditorType
        {
            get { return EditorType; }
        }

        bool ICustomProperty.IsBindable
        {
            get { return false; }
        }

        /// <summary>
        /// Reports true regardless of ReadOnly; IsReadOnly carries the flag.
        /// </summary>
        bool ICustomProperty.IsEditable
        {
            get { return true; }
        }

        bool ICustomProperty.IsExpandable
        {
            get { return false; }
        }

        bool ICustomProperty.IsReadOnly
        {
            get { return ReadOnly; }
        }

        string ICustomProperty.Name
        {
            get { return Name; }
        }

        int ICustomProperty.Order
        {
            get { return Order; }
        }

        object ICustomProperty.Owner
        {
            get { return Owner; }
        }

        ICustomProperty ICustomProperty.Parent
        {
            get
            {
                throw new NotImplementedException();
            }
            set
            {
                throw new NotImplementedException();
            }
        }

        string ICustomProperty.Path
        {
            get { throw new NotImplementedException(); }
        }

        Type ICustomProperty.Type
        {
            // Reports the generic argument rather than the runtime type of the stored value, so a
            // SimpleProperty<object> holding a string reports object.
            get { return typeof(T); }
        }

        /// <summary>
        /// Backing delegate for ValueChanged; the explicit add and remove accessors only combine
        /// and remove handlers on it.
        /// </summary>
        private event EventHandler _valueChanged;
        public event EventHandler ValueChanged
        {
            add
            {
                this._valueChanged += value;
            }
            remove
            {
                this._valueChanged -= value;
            }
        }

        /// <summary>
        /// The incoming value must be a T, or the cast throws. EqualityComparer&lt;T&gt;.Default
        /// decides equality, so writing an equal value raises no ValueChanged.
        /// </summary>
        object ICustomProperty.Value
        {
            get { return this._value; }
            set
            {
                // For a SimpleProperty<double> holding 1.0, writing a boxed 1.0 changes nothing
                // and raises nothing, while writing a boxed int 1 throws InvalidCastException,
                // because a boxed int cannot be unboxed as double. When T is a value type, null
                // also cannot be unboxed and the cast throws.
                if (!System.Collections.Generic.EqualityComparer<T>.Default.Equals(this._value, (T)value))
                {
                    // The value is stored before handlers run, so a handler reading Value sees the
                    // new value.
                    this._value = (T)value;
                    if (this._valueChanged != null)
                    {
                        // Handlers get only the sender and EventArgs.Empty, so they read Value
                        // themselves to learn the new value.
                        this._valueChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Backing delegate for ReadOnlyChanged, invoked from the ReadOnly setter.
        /// </summary>
        private event EventHandler _readOnlyChanged;
        public event EventHandler ReadOnlyChanged
        {
            add
            {
                this._readOnlyChanged += value;
            }
            remove
            {
                this._readOnlyChanged -= value;
            }
        }

        /// <summary>
        /// Backing delegate for DisplayNameChanged, invoked from the DisplayName setter.
        /// </summary>
        private event EventHandler _displayNameChanged;
        public event EventHandler DisplayNameChanged
        {
            add
            {
                this._displayNameChanged += value;
            }
            remove
            {
                this._displayNameChanged -= value;
            }
        }

    }

}
