using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;
using Microsoft.Win32;
using ViDi2;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI;

namespace Cognex.Designer.DeepLearning.Controls
{
    /// <summary>
    /// Shows the database views and status bar of the edited block, or of the sub task's database
    /// when there is no block. The host binds Block and SubTask; a new block, or a new sub task while
    /// there is no block, builds a new tool view model and cleans up the old one.
    /// </summary>
    public partial class DeepLearningBlockControl : UserControl
    {
        public static readonly DependencyProperty BlockProperty = DependencyProperty.Register(
            nameof(Block), typeof(IDeepLearningBlockBase), typeof(DeepLearningBlockControl), new PropertyMetadata(null, OnSubjectChanged));

        public static readonly DependencyProperty SubTaskProperty = DependencyProperty.Register(
            nameof(SubTask), typeof(IDeepLearningSubTask), typeof(DeepLearningBlockControl), new PropertyMetadata(null, OnSubjectChanged));

        public DeepLearningBlockControl()
        {
            InitializeComponent();

            // The hosting editor copies these bindings; reset and update parameters are not handled here.
            CommandBindings.Add(new CommandBinding(ToolCommands.Import, OnImport, CanUseTool));
            CommandBindings.Add(new CommandBinding(ToolCommands.Export, OnExport, CanUseTool));
        }

        public IDeepLearningBlockBase Block
        {
            get { return (IDeepLearningBlockBase)GetValue(BlockProperty); }
            set { SetValue(BlockProperty, value); }
        }

        public IDeepLearningSubTask SubTask
        {
            get { return (IDeepLearningSubTask)GetValue(SubTaskProperty); }
            set { SetValue(SubTaskProperty, value); }
        }

        public DeepLearningToolViewModel ViewModel { get; private set; }

        public IDatabaseExplorer DatabaseExplorer => ExplorerView;
        public IViewer Viewer => ImageView;
        public IDatabaseOverview DatabaseOverview => OverviewView;

        private static void OnSubjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (DeepLearningBlockControl)d;

            // The sub task matters only while there is no block.
            if (e.Property == SubTaskProperty && control.Block != null)
            {
                return;
            }

            control.ViewModel?.Cleanup();
            control.ViewModel = control.CreateViewModel();
            control.Root.DataContext = control.ViewModel;
        }

        /// <summary>
        /// The tool is prepared first, as the tool view model would do, so that its kind picks the view model.
        /// </summary>
        private DeepLearningToolViewModel CreateViewModel()
        {
            if (Block == null)
            {
                return SubTask?.ViewUpdater != null ? new DeepLearningToolViewModel(SubTask.ViewUpdater) : null;
            }

            if (Block.Tool == null)
            {
                Block.InitializeTool();
            }

            switch (Block.TrainingTool)
            {
                case IGreenTool _:
                    return new GreenToolViewModel(Block);
                case IRedTool _:
                    return new RedToolViewModel(Block);
                case IBlueTool blueTool when blueTool.Type == ToolType.BlueRead:
                    return new BlueReadToolViewModel(Block);
                case IBlueTool _:
                    return new BlueToolViewModel(Block);
                default:
                    return new DeepLearningToolViewModel(Block);
            }
        }

        private void CanUseTool(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = ViewModel?.Tool != null;
        }

        private void OnImport(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Title = Properties.Resources.ImportTool };
            if (dialog.ShowDialog() == true)
            {
                // A file the engine refuses ends in the engine's error message box, not at the dispatcher.
                try
                {
                    using (var stream = File.OpenRead(dialog.FileName))
                    {
                        ViewModel.Tool.Import(stream);
                    }
                }
                catch (System.Exception ex)
                {
                    ViDi2.Common.Utilities.ServiceLocator.Instance.GetNewInstance<IErrorMessageBoxService>().Show(ex.Message, ex.GetType().Name);
                }
            }
        }

        private void OnExport(object sender, ExecutedRoutedEventArgs e)
        {
            var dialog = new SaveFileDialog { Title = Properties.Resources.ExportTool };
            if (dialog.ShowDialog() == true)
            {
                File.WriteAllBytes(dialog.FileName, ViewModel.Tool.Export().ToArray());
            }
        }
    }
}
