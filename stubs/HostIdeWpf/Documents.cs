// Stand-in for the host IDE's WPF library: the document editor base and the document provider base.
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using Cognex.Designer.Core;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.ToolWindows;
using Cognex.ServiceLocator;

namespace Cognex.Designer.IDE.Documents
{
    /// <summary>
    /// A document's editor: it holds its content (declared in the editor's XAML) and the element members that the
    /// editors use. It is no visual and has no field of a WPF type, so that it and the document providers, which name
    /// it, load where WPF is missing. No window shows it here, so it is never loaded or unloaded.
    /// </summary>
    [ContentProperty(nameof(Content))]
    public class DocumentEditor : IDocument, INotifyPropertyChanged
    {
        private IApplicationComponent _subject;
        private object _commandBindings;

        public DocumentEditor() { }

        public DocumentEditor(IDevEnvModeProvider modeProvider)
        {
            ModeProvider = modeProvider;
            ModeProvider.ModeChanged += OnDevEnvModeChanged;
        }

        protected IDevEnvModeProvider ModeProvider { get; }
        public object Content { get; set; }
        public string Path { get; set; } = "";
        public string Title { get; set; }
        public bool IsEnabled { get; set; } = true;
        public CommandBindingCollection CommandBindings => (CommandBindingCollection)(_commandBindings ?? (_commandBindings = new CommandBindingCollection()));
        public bool ContentChanged => GetHasContentChanged();

        /// <summary>Setting it tells the editor before and after the change.</summary>
        public IApplicationComponent Subject
        {
            get => _subject;
            set
            {
                OnSubjectChanging(value);
                _subject = value;
                OnSubjectChanged();
            }
        }

        public event RoutedEventHandler Loaded { add { } remove { } }
        public event RoutedEventHandler Unloaded { add { } remove { } }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>The user closes the document.</summary>
        public void Close() => OnClose();

        /// <summary>The document manager closed the document.</summary>
        public virtual void Remove()
        {
            if (ModeProvider != null)
                ModeProvider.ModeChanged -= OnDevEnvModeChanged;
        }

        protected virtual void OnDevEnvModeChanged(object sender, DevEnvModeChangedEventArgs args) { }
        protected virtual bool GetIsVisibleInTestMode() => false;
        protected virtual void OnActiveSet() { }
        protected virtual void OnSubjectChanging(object value) { }
        protected virtual void OnSubjectChanged() { }
        protected virtual bool GetHasContentChanged() => false;
        protected virtual bool SaveChanges() => true;

        /// <summary>Closes the document through the document manager.</summary>
        protected virtual void OnClose() => Locator.Current.GetInstanceOrDefault<IDocumentManager>()?.CloseEditor(Subject, Path);
    }

    public abstract class DocumentProvider<T> : IDocumentProvider
    {
        protected DocumentProvider(IDevEnvModeProvider modeProvider, bool isDefault) { ModeProvider = modeProvider; }

        protected IDevEnvModeProvider ModeProvider { get; }

        public virtual bool CanOpen(IApplicationComponent subject, string path) => subject is T;
        public abstract DocumentEditor CreateDocument(IApplicationComponent subject, string path);
        protected abstract EditorContent GetPropertyEdit();
        protected abstract EditorContent GetToolboxEdit();

        IDocument IDocumentProvider.CreateDocument(IApplicationComponent subject, string path) => CreateDocument(subject, path);
    }
}
