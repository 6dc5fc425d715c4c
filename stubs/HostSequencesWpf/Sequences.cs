// Stand-in for the host IDE's sequence editor library: block views and their view models, the sequence editor (a document of a sub task) and its toolbars.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Composition;
using System.Windows.Controls;
using System.Windows.Media;
using Cognex.Designer.Core;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.ToolWindows;
using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;
using Cognex.Designer.Sequences.Internal;

namespace Cognex.Designer.Sequences.IDE.Properties
{
    /// <summary>The sequence editor's texts (the plug-in names the class and a key).</summary>
    public class Resources { }
}

namespace Cognex.Designer.Sequences.IDE.Internal.Views
{
    /// <summary>The view of a block in the sequence editor, shown with its view model.</summary>
    public class BlockView : Control
    {
        public IBlockViewModel ViewModel { get; set; }
    }

    /// <summary>Exports the view of blocks of the given type.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportAsBlockViewAttribute : ExportAttribute
    {
        public ExportAsBlockViewAttribute(Type blockType) : base(typeof(BlockView)) { BlockType = blockType; }
        public Type BlockType { get; }
        public Type ViewType { get; set; }
    }

    /// <summary>A view whose inner controls take the mouse while InternalMouseHandlerEnabled is set.</summary>
    public interface IInternalBlockMouseHandler
    {
        bool InternalMouseHandlerEnabled { get; set; }
    }
}

namespace Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel
{
    public interface IBlockViewModel { }

    public class BlockViewModel<T> : IBlockViewModel
    {
        public BlockViewModel(T model) { Model = model; }
        public T Model { get; set; }
        public virtual Color BackgroundColor => Colors.White;
    }

    public class SubTaskBlockViewModel : BlockViewModel<SubTask>
    {
        public SubTaskBlockViewModel(SubTask model) : base(model) { }
    }

    /// <summary>Exports a block view model: the contract, the view model's type, the block type it serves.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportAsBlockViewModelAttribute : ExportAttribute
    {
        public ExportAsBlockViewModelAttribute(params Type[] types) : base(types[0]) { ViewModelType = types[1]; BlockType = types[2]; }
        public Type ViewModelType { get; }
        public Type BlockType { get; }
    }
}

namespace Cognex.Designer.Sequences.IDE.Internal.Controls
{
    public class SmartCanvas : Canvas { }

    public interface IBlockView { }

    /// <summary>A toolbar the sequence editor shows above a sequence; null when the provider has none for it.</summary>
    public interface ISequenceToolBarProvider
    {
        ToolBar GetToolBar(Sequence subject);
    }

    public class SequenceEditorViewModel
    {
        public SequenceEditorViewModel(SubTask model) { Model = model; }
        public SubTask Model { get; }
        public IList<object> SelectedElements { get; } = new ObservableCollection<object>();
    }

    /// <summary>The editor of a sub task's sequence (its main document).</summary>
    public class SequenceEditor : DocumentEditor
    {
        public SequenceEditor(IDevEnvModeProvider modeProvider, SubTask model) : base(modeProvider) { ViewModel = new SequenceEditorViewModel(model); }
        public SequenceEditorViewModel ViewModel { get; }
    }

    [Export(typeof(IDocumentProvider))]
    public class SequenceDocumentProvider : DocumentProvider<SubTask>
    {
        [ImportingConstructor]
        public SequenceDocumentProvider(IDevEnvModeProvider modeProvider) : base(modeProvider, true) { }

        public override bool CanOpen(IApplicationComponent subject, string path) => subject is SubTask && path == "";

        public override DocumentEditor CreateDocument(IApplicationComponent subject, string path) =>
            new SequenceEditor(ModeProvider, (SubTask)subject) { Path = path, Subject = subject };

        protected override EditorContent GetPropertyEdit() => null;
        protected override EditorContent GetToolboxEdit() => null;
    }
}
