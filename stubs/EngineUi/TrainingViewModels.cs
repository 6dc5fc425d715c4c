// Stand-in for the engine UI library: the view models of a tool's database views, their factories and their registration.
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.UI;
using ViDi2.UI.ViewModels;

namespace ViDi2.Training.UI.ViewModels
{
    public interface IViewerViewModel
    {
        void Cleanup();
    }

    public interface IDatabaseExplorerViewModel
    {
        bool CanAddImages { get; set; }
        void Cleanup();
    }

    public interface IDatabaseOverviewViewModel
    {
        void Cleanup();
    }

    public interface IToolParametersViewModel
    {
        void Cleanup();
    }

    public interface IViewerViewModelFactory
    {
        IViewerViewModel Create(IDatabase database);
    }

    public interface IDatabaseExplorerViewModelFactory
    {
        /// <param name="fileHandler">Adds the images of a dropped image database file; null when there is none.</param>
        IDatabaseExplorerViewModel Create(IDatabase database, CdbFileHandler fileHandler);
    }

    public interface IDatabaseOverviewViewModelFactory
    {
        IDatabaseOverviewViewModel Create(IDatabase database);
    }

    public interface IToolParametersViewModelFactory
    {
        IToolParametersViewModel Create(ITool tool);
    }

    /// <summary>The image viewer of a database; its context menu is a new list on every read.</summary>
    public class ViewerViewModel : ViewModelBase, IViewerViewModel
    {
        private readonly ViewCommand _process = new ViewCommand();
        private readonly ViewCommand _rename = new ViewCommand();
        private readonly ViewCommand _remove = new ViewCommand();
        private readonly ViewCommand _export = new ViewCommand();

        public ViewerViewModel(IDatabase database) : base(false)
        {
            Database = database;
        }

        private IDatabase Database { get; set; }

        public ICommand Rename => _rename;

        public virtual IList<IMenuItemViewModel> ContextMenuViewModel => new List<IMenuItemViewModel>
        {
            new MenuItemViewModel("Process", _process),
            new MenuItemViewModel("Rename", _rename),
            new MenuItemViewModel("Remove", _remove),
            new MenuItemViewModel("Export", _export)
        };

        public override void Cleanup()
        {
            base.Cleanup();
            Database = null;
        }
    }

    public class ToolViewerViewModel : ViewerViewModel
    {
        public ToolViewerViewModel(IToolDatabase database) : base(database)
        {
        }
    }

    public class RedToolViewerViewModel : ViewerViewModel
    {
        public RedToolViewerViewModel(IRedDatabase database) : base(database)
        {
        }
    }

    public class BlueToolViewerViewModel : ViewerViewModel
    {
        public BlueToolViewerViewModel(IBlueDatabase database) : base(database)
        {
        }
    }

    internal sealed class DatabaseExplorerViewModel : ViewModelBase, IDatabaseExplorerViewModel
    {
        public DatabaseExplorerViewModel(IDatabase database, CdbFileHandler fileHandler) : base(false)
        {
            Database = database;
            FileHandler = fileHandler;
            CanAddImages = true;
        }

        public IDatabase Database { get; private set; }
        public CdbFileHandler FileHandler { get; private set; }
        public bool CanAddImages { get; set; }

        public override void Cleanup()
        {
            base.Cleanup();
            Database = null;
            FileHandler = null;
        }
    }

    internal sealed class DatabaseOverviewViewModel : ViewModelBase, IDatabaseOverviewViewModel
    {
        public DatabaseOverviewViewModel(IDatabase database) : base(false)
        {
            Database = database;
        }

        public IDatabase Database { get; private set; }

        public override void Cleanup()
        {
            base.Cleanup();
            Database = null;
        }
    }

    internal sealed class ToolParametersViewModel : ViewModelBase, IToolParametersViewModel
    {
        public ToolParametersViewModel(ITool tool) : base(false)
        {
            Tool = tool;
        }

        public ITool Tool { get; private set; }

        public override void Cleanup()
        {
            base.Cleanup();
            Tool = null;
        }
    }

    internal sealed class DatabaseExplorerViewModelFactory : IDatabaseExplorerViewModelFactory
    {
        public IDatabaseExplorerViewModel Create(IDatabase database, CdbFileHandler fileHandler) => new DatabaseExplorerViewModel(database, fileHandler);
    }

    internal sealed class DatabaseOverviewViewModelFactory : IDatabaseOverviewViewModelFactory
    {
        public IDatabaseOverviewViewModel Create(IDatabase database) => new DatabaseOverviewViewModel(database);
    }

    internal sealed class ToolParametersViewModelFactory : IToolParametersViewModelFactory
    {
        public IToolParametersViewModel Create(ITool tool) => new ToolParametersViewModel(tool);
    }

    /// <summary>
    /// Puts the engine UI's own factories in the engine's locator (creating it if need be), each only where
    /// nothing is registered yet. The image viewer's factory is the application's to register.
    /// </summary>
    internal static class UiServices
    {
        public static void Register()
        {
            ViDiSuiteServiceLocator.Initialize();
            RegisterDefault<IDatabaseExplorerViewModelFactory>(() => new DatabaseExplorerViewModelFactory());
            RegisterDefault<IDatabaseOverviewViewModelFactory>(() => new DatabaseOverviewViewModelFactory());
            RegisterDefault<IToolParametersViewModelFactory>(() => new ToolParametersViewModelFactory());
        }

        private static void RegisterDefault<T>(Func<T> factory) where T : class
        {
            if (ServiceLocator.Instance.GetExistingInstanceOrDefault<T>() == null)
            {
                ServiceLocator.Instance.Register(factory);
            }
        }
    }
}
