// Stand-in for the host IDE's SDK: the explorer's nodes, tooltips and context menu entries, and the main menu's actions.
using System;
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using System.Windows.Input;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Explorer.ContextMenu;

namespace Cognex.Designer.IDE.Explorer
{
    public interface IBaseNode
    {
        object Subject { get; }
    }

    public class ExplorerNode : IBaseNode
    {
        public ExplorerNode(object subject) { Subject = subject; }
        public object Subject { get; }
    }
}

namespace Cognex.Designer.IDE.Explorer.Internal
{
    /// <summary>The tooltip of an explorer node; the host asks the provider exported for the node's type (a provider for a base type serves it).</summary>
    public interface ITooltipProvider<in T>
    {
        string GetTooltip(T nodeValue);
        string GetTooltip(object nodeValue);
    }
}

namespace Cognex.Designer.IDE.Explorer.ContextMenu
{
    public class ContextMenuEntryMetadata { }

    public interface IBaseNodeContextMenuEntry
    {
        IEnumerable<IBaseNodeContextMenuEntry> GetSubItems(Explorer.IBaseNode[] selectedNodes);
        ContextMenuEntryMetadata GetInternalMetaData(Explorer.IBaseNode[] selectedNodes);
        bool IsVisible(Explorer.IBaseNode[] selectedNodes);
        bool IsEnabled(Explorer.IBaseNode[] selectedNodes);
        void Execute(Explorer.IBaseNode[] selectedNodes);
    }

    public abstract class BaseNodeContextMenuEntry : IBaseNodeContextMenuEntry
    {
        protected BaseNodeContextMenuEntry(IDevEnvModeProvider modeProvider) { ModeProvider = modeProvider; }
        protected IDevEnvModeProvider ModeProvider { get; }
        public abstract IEnumerable<IBaseNodeContextMenuEntry> GetSubItems(Explorer.IBaseNode[] selectedNodes);
        public abstract ContextMenuEntryMetadata GetInternalMetaData(Explorer.IBaseNode[] selectedNodes);
        public abstract bool IsVisible(Explorer.IBaseNode[] selectedNodes);
        public virtual bool IsEnabled(Explorer.IBaseNode[] selectedNodes) => true;
        public abstract void Execute(Explorer.IBaseNode[] selectedNodes);
    }

    /// <summary>Exports a context menu entry; its text is the resource <see cref="Key"/> of <see cref="ResourceType"/>.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class)]
    public class ExportContextMenuEntryAttribute : ExportAttribute
    {
        public ExportContextMenuEntryAttribute(Type resourceType, string key) : base(typeof(IBaseNodeContextMenuEntry))
        {
            ResourceType = resourceType; Key = key;
        }
        public Type ResourceType { get; }
        public string Key { get; }
        public string CategorySet { get; set; }
        public int OrderSet { get; set; }
    }
}

namespace Cognex.Designer.IDE.Explorer.Internal.MenuItems
{
    /// <summary>An entry for exactly one selected node: its subject decides.</summary>
    public abstract class SingleSubjectMenuItem : BaseNodeContextMenuEntry
    {
        protected SingleSubjectMenuItem(IDevEnvModeProvider modeProvider) : base(modeProvider) { }

        protected abstract void InternalExecuteDefault(object subject);
        protected abstract bool InternalGetIsVisible(object subject);
        protected virtual bool InternalGetIsEnabled(object subject) => true;

        public override IEnumerable<IBaseNodeContextMenuEntry> GetSubItems(Explorer.IBaseNode[] selectedNodes) => null;
        public override ContextMenuEntryMetadata GetInternalMetaData(Explorer.IBaseNode[] selectedNodes) => null;
        public override bool IsVisible(Explorer.IBaseNode[] selectedNodes) => selectedNodes.Length == 1 && InternalGetIsVisible(selectedNodes[0].Subject);
        public override bool IsEnabled(Explorer.IBaseNode[] selectedNodes) => selectedNodes.Length == 1 && InternalGetIsEnabled(selectedNodes[0].Subject);
        public override void Execute(Explorer.IBaseNode[] selectedNodes) => InternalExecuteDefault(selectedNodes.Single().Subject);
    }
}

namespace Cognex.Designer.IDE.MainMenu
{
    public enum ActionType { Primary, CheckBox }

    /// <summary>An entry of the main menu (Path: menu|entry); the menu runs it as a command.</summary>
    public interface IMenuAction : ICommand
    {
        string DisplayName { get; }
        string Path { get; }
        string ToolTip { get; }
        int Position { get; }
        ActionType ActionType { get; }
        bool PutSeparatorAfterItem { get; }
        bool IsChecked { get; }
    }

    public abstract class MenuActionBase : IMenuAction
    {
        public string DisplayName { get; protected set; }
        public string Path { get; protected set; }
        public string ToolTip { get; protected set; }
        public int Position { get; protected set; }
        public ActionType ActionType { get; protected set; }
        public bool PutSeparatorAfterItem { get; protected set; }
        public bool IsChecked { get; protected set; }
        public event EventHandler CanExecuteChanged;

        protected abstract void OnExecute(object obj);
        protected abstract bool CanExecute(object obj);
        bool ICommand.CanExecute(object parameter) => CanExecute(parameter);
        void ICommand.Execute(object parameter) => OnExecute(parameter);
    }
}
