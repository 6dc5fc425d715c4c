/*
 * Builds the view model behind a deep-learning tool's editor: viewer, database explorer and
 * database overview panels, plus status-bar items. A tool-parameters panel is added only when
 * built from a block model. There are two construction paths. One starts from a block model,
 * initializes its tool if needed and binds to its training tool. The other starts from a
 * ViewUpdater, binds only to its database and leaves Tool null. Both end in
 * AddDefaultToolStatusBarItems, whose items depend on whether Tool is set, and Cleanup passes on
 * to the panels, the info item and the tool-specific items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.Training.UI.ViewModels;
using ViDi2.UI;
using ViDi2.UI.ViewModels;
using Canvas = System.Windows.Controls.Canvas;
using Color = System.Windows.Media.Color;
using ResourceDictionary = System.Windows.ResourceDictionary;
using ITool = ViDi2.Training.ITool;
using IDatabase = ViDi2.Training.IDatabase;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.Tools
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar;
    using ServiceLocator = ViDi2.Common.Utilities.ServiceLocator;

    public class DeepLearningToolViewModel : ViewModelBase
    {
        /// <summary>
        /// Shared by all instances; the pack URI resolves icons from this assembly's
        /// Resources/Icons.xaml.
        /// </summary>
        protected static ResourceDictionary Icons = new ResourceDictionary { Source = new Uri("pack://application:,,,/Cognex.Designer.DeepLearning.Controls;component/Resources/Icons.xaml") };

        /// <summary>
        /// Leaves all panels, items and collections null. Cleanup tolerates this through its null
        /// checks.
        /// </summary>
        public DeepLearningToolViewModel()
            : base(false)
        {
        }

        public DeepLearningToolViewModel(IDeepLearningBlockBase model)
            : base(false)
        {
            // Creates the model's tool when it is absent, before its TrainingTool and database are
            // read below.
            if (model.Tool == null)
            {
                model.InitializeTool();
            }

            ViewerViewModel = ServiceLocator.Instance.GetNewInstance<IViewerViewModelFactory>().Create(model.TrainingTool.Database);
            DatabaseExplorerViewModel = ServiceLocator.Instance.GetNewInstance<IDatabaseExplorerViewModelFactory>().Create(model.TrainingTool.Database, null);
            ToolParametersViewModel = ServiceLocator.Instance.GetNewInstance<IToolParametersViewModelFactory>().Create(model.TrainingTool);
            DatabaseOverviewViewModel = ServiceLocator.Instance.GetNewInstance<IDatabaseOverviewViewModelFactory>().Create(model.TrainingTool.Database);

            // Images cannot be added through the explorer in this view.
            DatabaseExplorerViewModel.CanAddImages = false;

            // Must run before AddDefaultToolStatusBarItems, which reads Tool.Database and uses
            // Tool to choose the items.
            UpdateTool(model.TrainingTool);

            SharedItems = new ObservableCollection<ToolStatusBarItemViewModel>();
            ToolSpecificItems = new ObservableCollection<ToolStatusBarItemViewModel>();

            AddDefaultToolStatusBarItems(Tool.Database);
        }

        public DeepLearningToolViewModel(ViewUpdater databaseUpdater)
            : base(false)
        {
            ObservableTool = databaseUpdater;
            // Tool stays null on this path, so the status bar gets only the info item, the
            // image-count item and a hidden hamburger menu. ToolParametersViewModel is never
            // created here.
            Tool = null;

            ViewerViewModel = ServiceLocator.Instance.GetNewInstance<IViewerViewModelFactory>().Create(databaseUpdater.Database);
            DatabaseExplorerViewModel = ServiceLocator.Instance.GetNewInstance<IDatabaseExplorerViewModelFactory>().Create(databaseUpdater.Database, null);
            DatabaseOverviewViewModel = ServiceLocator.Instance.GetNewInstance<IDatabaseOverviewViewModelFactory>().Create(databaseUpdater.Database);

            SharedItems = new ObservableCollection<ToolStatusBarItemViewModel>();
            ToolSpecificItems = new ObservableCollection<ToolStatusBarItemViewModel>();

            AddDefaultToolStatusBarItems(databaseUpdater.Database);
        }

        public override void Cleanup()
        {
            base.Cleanup();

            if (ViewerViewModel != null)
            {
                ViewerViewModel.Cleanup();
            }

            if (DatabaseExplorerViewModel != null)
            {
                DatabaseExplorerViewModel.Cleanup();
            }

            if (ToolParametersViewModel != null)
            {
                ToolParametersViewModel.Cleanup();
            }

            if (DatabaseOverviewViewModel != null)
            {
                DatabaseOverviewViewModel.Cleanup();
            }

            // Status-bar items detach their database and status handlers here; until then the
            // database keeps them reachable.
            InfoItem?.Cleanup();

            if (ToolSpecificItems != null)
            {
                foreach (var item in ToolSpecificItems)
                {
                    item.Cleanup();
                }
            }
        }

        public IViewerViewModel ViewerViewModel { get; }
        public IDatabaseExplorerViewModel DatabaseExplorerViewModel { get; }
        public IDatabaseOverviewViewModel DatabaseOverviewViewModel { get; }
        public IToolParametersViewModel ToolParametersViewModel { get; }

        public IToolPillObservable ObservableTool { get; private set; }
        public ITool Tool { get; private set; }

        public Color ToolFamilyColor
        {
            // Falls back to the default ToolType when no tool is bound, so the getter also works
            // on the ViewUpdater path.
            get { return ToolColorsAndIcons.GetFamilyColorForTool(Tool?.Type ?? default(ToolType)); }
        }

        public Canvas ToolIcon
        {
            get { return ToolColorsAndIcons.GetIconForTool(Tool?.Type ?? default(ToolType)); }
        }

        public ToolStatusBarItemViewModel HamburgerMenuItem { get; private set; }
        public ToolStatusBarItemViewModel InfoItem { get; protected set; }
        public ToolStatusBarItemViewModel UpdateParametersItem { get; private set; }

        public ObservableCollection<ToolStatusBarItemViewModel> SharedItems { get; }

        public ObservableCollection<ToolStatusBarItemViewModel> ToolSpecificItems { get; }

        public bool HasToolSpecificItems
        {
            // True after either non-default constructor, because the image-count item is always
            // added.
            get { return ToolSpecificItems.Any(); }
        }

        /// <summary>
        /// Sets Tool and ObservableTool to the same object. Status-bar items created earlier keep
        /// the tool they captured.
        /// </summary>
        public void UpdateTool(ITool tool)
        {
            Tool = tool;
            ObservableTool = tool;
        }

        private void AddDefaultToolStatusBarItems(IDatabase database)
        {
            // The hamburger menu is shown only when a tool is bound.
            HamburgerMenuItem = new ToolStatusBarItemViewModel(this) {
                Icon = Icons["HamburgerMenu"] as Canvas,
                IsVisible = Tool != null
            };

            // Derived classes clean this up and replace it with a tool-specific info item after the
            // base constructor returns.
            InfoItem = new StatusBarInfoBaseViewModel(this, database);
            ToolSpecificItems.Add(new StatusBarImagesIndicatorViewModel(this, database));

            // Import, export, reset, the training indicator and the update-parameters item exist
            // only with a tool; otherwise UpdateParametersItem stays null.
            if (Tool != null)
            {
                SharedItems.Add(CreateImportItem());
                SharedItems.Add(CreateExportItem());
                SharedItems.Add(CreateResetItem());
                ToolSpecificItems.Add(new StatusBarTrainingIndicatorViewModel(this, Tool));

                UpdateParametersItem = new ToolStatusBarItemViewModel(this) {
                    ItemText = ViDi2.Training.UI.Properties.Resources.Tool_UpdateParameters,
                    ToolCommand = ToolCommands.UpdateParameters
                };
            }
        }

        /// <summary>
        /// Reset, import and export items are built the same way and differ only in their resource
        /// text and ToolCommand value.
        /// </summary>
        private ToolStatusBarItemViewModel CreateResetItem()
        {
            return new ToolStatusBarItemViewModel(this)
            {
                ItemText = Properties.Resources.ResetTool,
                ToolCommand = ToolCommands.Reset
            };
        }

        private ToolStatusBarItemViewModel CreateImportItem()
        {
            return new ToolStatusBarItemViewModel(this)
            {
                ItemText = Properties.Resources.ImportTool,
                ToolCommand = ToolCommands.Import
            };
        }

        private ToolStatusBarItemViewModel CreateExportItem()
        {
            return new ToolStatusBarItemViewModel(this)
            {
                ItemText = Properties.Resources.ExportTool,
                ToolCommand = ToolCommands.Export
            };
        }
    }
}
