// Stand-in for the host IDE's SDK: documents (an editor per component and path), object editors, document providers and the document manager.
using System;
using System.Collections.Generic;
using System.Linq;
using Cognex.Designer.Core;
using Cognex.Designer.Editor.Modes;

namespace Cognex.Designer.IDE.Documents
{
    /// <summary>An open document: the editor of a component under a path ("" is its main editor).</summary>
    public interface IDocument
    {
        IApplicationComponent Subject { get; }
        string Path { get; }
        /// <summary>Called by the document manager when the document is closed.</summary>
        void Remove();
    }

    public interface IDocumentManager
    {
        IDocument CurrentDocument { get; }
        event EventHandler CurrentDocumentChanged;
        /// <summary>Brings the component's editor under the path to the front; opens it through a document provider when it is not open (unless told not to).</summary>
        IDocument GetEditor(IApplicationComponent subject, string path = "", bool openIfClosed = true, object options = null);
        bool CanEdit(IApplicationComponent subject, string path);
        void CloseEditor(IApplicationComponent subject, string path);
    }

    /// <summary>What the host runs when the user opens a component (in the explorer).</summary>
    public interface IObjectEditor
    {
        bool CanOpen(IApplicationComponent subject, string path = "");
        void Open(IApplicationComponent subject, string path = "");
    }

    public abstract class ObjectEditor<T> : IObjectEditor
    {
        protected ObjectEditor(IDevEnvModeProvider modeProvider, bool isDefault = true) { ModeProvider = modeProvider; }
        protected IDevEnvModeProvider ModeProvider { get; }
        public virtual bool CanOpen(IApplicationComponent subject, string path = "") => subject is T;
        public abstract void Open(IApplicationComponent subject, string path = "");
    }

    /// <summary>Creates the documents of the components (and paths) it accepts.</summary>
    public interface IDocumentProvider
    {
        bool CanOpen(IApplicationComponent subject, string path);
        IDocument CreateDocument(IApplicationComponent subject, string path);
    }

    /// <summary>
    /// The open documents, the current one first in line. Opening goes through the first provider that accepts the
    /// component and path; the user's open request first through the first object editor that accepts it.
    /// </summary>
    public class DocumentManager : IDocumentManager
    {
        private readonly List<IDocument> _documents = new List<IDocument>();
        private IDocument _current;

        public IList<IDocumentProvider> Providers { get; } = new List<IDocumentProvider>();
        public IList<IObjectEditor> ObjectEditors { get; } = new List<IObjectEditor>();
        public IEnumerable<IDocument> Documents => _documents.ToArray();

        public IDocument CurrentDocument
        {
            get => _current;
            private set { if (_current != value) { _current = value; CurrentDocumentChanged?.Invoke(this, EventArgs.Empty); } }
        }

        public event EventHandler CurrentDocumentChanged;

        /// <summary>The user opens a component.</summary>
        public void Open(IApplicationComponent subject, string path = "")
        {
            var editor = ObjectEditors.FirstOrDefault(e => e.CanOpen(subject, path));
            if (editor != null)
                editor.Open(subject, path);
            else
                GetEditor(subject, path);
        }

        public IDocument GetEditor(IApplicationComponent subject, string path = "", bool openIfClosed = true, object options = null)
        {
            var document = Find(subject, path);
            if (document == null && openIfClosed)
            {
                var provider = Providers.FirstOrDefault(p => p.CanOpen(subject, path));
                if (provider == null)
                    return null;
                document = provider.CreateDocument(subject, path);
                _documents.Add(document);
            }
            if (document != null)
                CurrentDocument = document;
            return document;
        }

        public bool CanEdit(IApplicationComponent subject, string path) => Find(subject, path) != null || Providers.Any(p => p.CanOpen(subject, path));

        public void CloseEditor(IApplicationComponent subject, string path)
        {
            var document = Find(subject, path);
            if (document == null)
                return;
            _documents.Remove(document);
            document.Remove();
            if (CurrentDocument == document)
                CurrentDocument = _documents.LastOrDefault();
        }

        private IDocument Find(IApplicationComponent subject, string path) => _documents.FirstOrDefault(d => d.Subject == subject && d.Path == (path ?? ""));
    }
}

namespace Cognex.Designer.IDE.ToolWindows
{
    /// <summary>What a document shows in the property or toolbox window.</summary>
    public class EditorContent { }
}
