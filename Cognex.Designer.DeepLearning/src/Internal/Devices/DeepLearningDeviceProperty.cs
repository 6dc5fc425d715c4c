/*
 * Describes one custom property for a designer property grid: the constructor captures owner,
 * category, names, description and value type, and most other members return fixed answers.
 * EditorOptions hands back that type as its only element, and EditorType always names the
 * component picker editor. Value holds the chosen object and raises ValueChanged only when the new
 * value differs by reference.
 */
using Cognex.Designer.Core;
using System;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    public class DeepLearningDeviceProperty : ICustomProperty
    {
        private object _owner;
        private string _category;
        private string _name;
        private string _displayName;
        private string _description;
        private string _editorType;
        private Type _type;
        private object _value;

        public DeepLearningDeviceProperty(object owner, string category, string name, string displayName, string description, string editorType, Type type)
        {
            _owner = owner;
            _category = category;
            _name = name;
            _displayName = displayName;
            _description = description;
            _editorType = editorType;
            _type = type;
        }

        public string Category => _category;

        public ICustomProperty[] ChildProperties => null;

        public string Description => _description;

        public object DevelopmentModeValue => true;

        public string DisplayName => _displayName;

        public object[] EditorOptions => new object[] { _type };

        /// <summary>
        /// Fixed editor name; the editorType constructor argument kept in _editorType does not
        /// affect it.
        /// </summary>
        public string EditorType => "componentpicker";

        public bool IsBindable => false;

        public bool IsEditable => true;

        public bool IsExpandable => false;

        public bool IsReadOnly => false;

        public string Name => _name;

        public int Order => 0;

        public object Owner => _owner;

        public ICustomProperty Parent { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
        public string Path => throw new NotImplementedException();

        public Type Type => _type;

        public event EventHandler ValueChanged;

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // The comparison is on object references, so assigning an equal boxed value type
                // as a new box counts as a change and raises ValueChanged again.
                if (_value != value)
                {
                    _value = value;
                    ValueChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler ChildPropertiesChanged;
        public event EventHandler DisplayNameChanged;
        public event EventHandler ReadOnlyChanged;

        public ICustomProperty ChildProperty(string name)
        {
            throw new NotImplementedException();
        }
    }
}
