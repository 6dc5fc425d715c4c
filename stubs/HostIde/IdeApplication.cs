// Stand-in for the host IDE application: its services (documents, mode, busy waiter), the composition of the IDE and
// plug-in assemblies' parts (the host's own exports being the services in its locator), the lookups that use the parts
// (explorer context menu, error search, type editors, clipboard; tooltips come from the container) and the shutdown.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Composition;
using System.Composition.Hosting;
using System.Composition.Hosting.Core;
using System.Linq;
using System.Reflection;
using Cognex.Designer.Core.Internal.TypeLoader;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.Explorer;
using Cognex.Designer.IDE.Explorer.ContextMenu;
using Cognex.Designer.IDE.Internal.Search;
using Cognex.Designer.IDE.MainMenu;
using Cognex.Designer.IDE.TypeEditors;
using Cognex.Designer.IDE.Visualization;
using Cognex.Designer.Sequences.IDE.Internal.Actions;
using Cognex.Designer.UI.Utils;
using Cognex.ServiceLocator;

namespace Cognex.Designer.Core.Internal
{
    public class IdeApplication : IHostApplication
    {
        private readonly List<Lazy<IBaseNodeContextMenuEntry, IDictionary<string, object>>> _contextMenu = new List<Lazy<IBaseNodeContextMenuEntry, IDictionary<string, object>>>();
        private readonly List<IClipboardNotifications> _clipboardNotifications = new List<IClipboardNotifications>();
        private readonly List<ISystemSearcher> _searchers = new List<ISystemSearcher>();

        /// <summary>Puts the IDE's services in the locator (after the host application made it).</summary>
        public IdeApplication()
        {
            var supportedTypes = new SupportedTypes();
            Locator.Current.Register<IDocumentManager>(Documents);
            Locator.Current.Register<IDevEnvModeProvider>(Modes);
            Locator.Current.Register<IBackgroundWaiter>(Waiter);
            Locator.Current.Register<IHostApplication>(this);
            Locator.Current.Register<ISupportedTypes>(supportedTypes);
            Locator.Current.Register<ISupportedTypes>(supportedTypes, "SubTask");
        }

        public DocumentManager Documents { get; } = new DocumentManager();
        public DevEnvModeProvider Modes { get; } = new DevEnvModeProvider();
        public BackgroundWaiter Waiter { get; } = new BackgroundWaiter();
        public CompositionHost Container { get; private set; }

        public event CancelEventHandler ApplicationShutdownInitiated;
        public event EventHandler ApplicationShuttingDown;

        /// <summary>
        /// Composes the parts of the assemblies, imports what the IDE uses and creates the shared parts that export
        /// themselves (they are put in the locator). Returns one line per kind of part: what was created, what failed.
        /// </summary>
        public IList<string> Compose(params Assembly[] assemblies)
        {
            var types = assemblies.SelectMany(HostApplication.LoadableTypes).ToList();
            Container = new ContainerConfiguration().WithParts(types).WithProvider(new LocatorExports()).CreateContainer();
            var lines = new List<string>();
            foreach (var p in Import<IDocumentProvider>(lines, "Document providers")) Documents.Providers.Add(p.Value);
            foreach (var p in Import<IObjectEditor>(lines, "Object editors")) Documents.ObjectEditors.Add(p.Value);
            Import<IMenuAction>(lines, "Main menu actions");
            _contextMenu.AddRange(Import<IBaseNodeContextMenuEntry>(lines, "Context menu entries"));
            _clipboardNotifications.AddRange(Import<IClipboardNotifications>(lines, "Clipboard notifications").Select(p => p.Value));
            _searchers.AddRange(Import<ISystemSearcher>(lines, "Searchers").Select(p => p.Value));
            Import<ITypeEditor>(lines, "Type editors");
            Import<IVisualizer>(lines, "Visualizers");
            foreach (var type in types.Where(t => t.IsDefined(typeof(SharedAttribute), false) && t.GetCustomAttributes<ExportAttribute>(false).Any(e => e.ContractType == t)))
            {
                try
                {
                    Locator.Current.Register(type, Container.GetExport(type));
                    lines.Add("Shared part " + type.Name + ": created");
                }
                catch (Exception e)
                {
                    lines.Add("Shared part " + type.Name + ": failed (" + Failure(e) + ")");
                }
            }
            return lines;
        }

        /// <summary>The explorer's context menu of a node of the subject: the keys of the entries shown, and whether each is enabled.</summary>
        public IDictionary<string, bool> ContextMenu(object subject)
        {
            var nodes = new IBaseNode[] { new ExplorerNode(subject) };
            return _contextMenu.Where(e => e.Value.IsVisible(nodes)).ToDictionary(e => (string)e.Metadata["Key"], e => e.Value.IsEnabled(nodes));
        }

        public ErrorInformation[] ErrorSearch(IApplicationComponent component) => _searchers.SelectMany(s => s.ErrorSearch(component)).ToArray();

        /// <summary>A new editor of the type editor name, attached to the value as the property grid does.</summary>
        public ITypeEditor TypeEditor(string name, object value, Type type, params object[] options)
        {
            var editor = Container.GetExports<Lazy<ITypeEditor, IDictionary<string, object>>>().Single(e => (string)e.Metadata["Name"] == name).Value;
            editor.Attach(value, type, options);
            return editor;
        }

        public SequenceClipboard Clipboard() => new SequenceClipboard(_clipboardNotifications);

        /// <summary>The user quits: unless a handler cancels, the application shuts down. Returns whether it did.</summary>
        public bool Shutdown()
        {
            var args = new CancelEventArgs();
            ApplicationShutdownInitiated?.Invoke(this, args);
            if (args.Cancel)
                return false;
            ApplicationShuttingDown?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private List<Lazy<T, IDictionary<string, object>>> Import<T>(IList<string> lines, string what)
        {
            var created = new List<Lazy<T, IDictionary<string, object>>>();
            var failed = new List<string>();
            try
            {
                foreach (var part in Container.GetExports<Lazy<T, IDictionary<string, object>>>())
                {
                    try
                    {
                        var value = part.Value;
                        created.Add(part);
                    }
                    catch (Exception e)
                    {
                        failed.Add(Failure(e));
                    }
                }
            }
            catch (Exception e)
            {
                failed.Add(Failure(e));
            }
            lines.Add(what + ": " + string.Join(", ", created.Select(p => p.Value.GetType().Name)) + (failed.Count > 0 ? "; failed: " + string.Join("; ", failed.Distinct()) : ""));
            return created;
        }

        private static string Failure(Exception e)
        {
            var inner = e.GetBaseException();
            return inner.GetType().Name + ": " + inner.Message.Split('\n')[0].Trim();
        }

        private sealed class SupportedTypes : ISupportedTypes { }

        /// <summary>Exports the services registered in the host's locator under their type (and key as contract name).</summary>
        private sealed class LocatorExports : ExportDescriptorProvider
        {
            private static readonly MethodInfo GetInstanceOrDefault = typeof(Locator).GetMethod(nameof(Locator.GetInstanceOrDefault));

            public override IEnumerable<ExportDescriptorPromise> GetExportDescriptors(CompositionContract contract, DependencyAccessor descriptorAccessor)
            {
                if (contract.ContractType.ContainsGenericParameters || contract.ContractType.IsValueType)
                    return NoExportDescriptors;
                var instance = GetInstanceOrDefault.MakeGenericMethod(contract.ContractType).Invoke(Locator.Current, new object[] { contract.ContractName });
                if (instance == null)
                    return NoExportDescriptors;
                return new[] { new ExportDescriptorPromise(contract, "host locator", true, NoDependencies, d => ExportDescriptor.Create((c, o) => instance, NoMetadata)) };
            }
        }
    }
}
