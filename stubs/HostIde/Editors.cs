// Stand-in for the host IDE's SDK: type editors of the property grid and visualizers of values.
using System;
using System.Collections;
using System.Composition;
using System.Windows;

namespace Cognex.Designer.IDE.TypeEditors
{
    /// <summary>An editor of a property value, named by the property's editor type.</summary>
    public interface ITypeEditor
    {
        void Attach(object initialValue, Type expectedDataType, object[] options);
    }

    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportTypeEditorAttribute : ExportAttribute
    {
        public ExportTypeEditorAttribute(string name, Type type) : base(typeof(ITypeEditor)) { Name = name; Type = type; }
        public string Name { get; }
        public Type Type { get; }
    }

    /// <summary>A type editor that shows a control of type C, whose Value dependency property holds the edited value.</summary>
    public abstract class TypeEditor<C> : ITypeEditor where C : DependencyObject, new()
    {
        protected DependencyProperty ValueProperty { get; set; }
        public C Editor { get; private set; }

        protected abstract void SetValueDependencyProperty();

        public virtual void Attach(object initialValue, Type expectedDataType, object[] options)
        {
            Editor = new C();
            SetValueDependencyProperty();
            Editor.SetValue(ValueProperty, initialValue);
        }
    }
}

namespace Cognex.Designer.IDE.TypeEditors.Internal
{
    /// <summary>Offers the values of an enum (Items) for the property.</summary>
    public class EnumEditor : ITypeEditor
    {
        public IEnumerable Items { get; private set; }

        public virtual void Attach(object initialValue, Type expectedDataType, object[] options) => SetItemSource(Enum.GetValues(expectedDataType), expectedDataType);

        protected void SetItemSource(IEnumerable items, Type type) => Items = items;
    }
}

namespace Cognex.Designer.IDE.Visualization
{
    public interface IVisualizer
    {
        bool IsActionVisualizer { get; }
        bool IsComplex { get; }
        object VisualizerContent { get; }
        Size DefaultSize { get; }
        Size IconSize { get; }
        object Subject { get; set; }
        void Visualize();
    }

    /// <summary>Exports a visualizer of values of the given type.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportVisualizerAttribute : ExportAttribute
    {
        public ExportVisualizerAttribute(Type type) : base(typeof(IVisualizer)) { Type = type; }
        public Type Type { get; }
    }
}
