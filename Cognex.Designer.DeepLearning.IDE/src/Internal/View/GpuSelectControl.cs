/*
 * A GPU selection editor, registered as "GpuEditor" for string values, together with the control
 * it shows. Attach passes the first option, if it is a subtask, and the initial string to the
 * control's view model. When the user closes the dropdown, the view model updates SelectedGpus.
 * The resulting PropertyChanged event copies SelectedGpus into ValueProperty, which the editor
 * watches through SetValueDependencyProperty. Keyboard input in the combo box is limited to
 * confirm, cancel and arrow navigation.
 */
using Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel;
using Cognex.Designer.IDE.TypeEditors;
using Cognex.Designer.IDE.TypeEditors.Internal;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    [ExportTypeEditor("GpuEditor", typeof(string ))]
    public class GpuEditor : TypeEditor<GpuSelectControl>
    {
        protected override void SetValueDependencyProperty()
        {
            ValueProperty = GpuSelectControl.ValueProperty;
        }

        public override void Attach(object initialValue, System.Type expectedDataType, object[] options)
        {
            base.Attach(initialValue, expectedDataType, options);

            DeepLearningSubTaskBase subTask = null;
            // An empty options array, or a first option that is not a subtask, leaves subTask
            // null, and that null is passed on.
            if (options.Length > 0)
                subTask = options[0] as DeepLearningSubTaskBase;

            Editor.InitializeGpus(subTask, initialValue as string);
        }
    }

    /// <summary>
    /// Interaction logic for GpuSelectControl.xaml
    /// </summary>
    public partial class GpuSelectControl : UserControl
    {
        /// <summary>
        /// Created once per control in the constructor and used as the DataContext, so bindings and
        /// this code share the same instance.
        /// </summary>
        GpuListViewModel _viewModel;

        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(GpuSelectControl), new PropertyMetadata(null));

        public GpuSelectControl()
        {
            InitializeComponent();

            _viewModel = new GpuListViewModel();
            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
            DataContext = _viewModel;
        }

        private void _viewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The name is compared as a plain string, so it must match the view model's property
            // name exactly or the value stops syncing.
            if (e.PropertyName == "SelectedGpus")
            {
                SetValue(ValueProperty, _viewModel.SelectedGpus);
            }
        }

        private void cboGpu_DropDownClosed(object sender, System.EventArgs e)
        {
            // The selection is committed only when the dropdown closes, not on each item toggle.
            _viewModel.UpdateSelectedGpus();
        }

        internal void InitializeGpus(DeepLearningSubTaskBase subTask, string initialValue)
        {
            _viewModel.InitializeGpus(subTask, initialValue);
        }

        private void cboGpu_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key except Return, Escape, Up and Down is marked handled here, so typing can't
            // change the selection.
            if ((e.Key != Key.Return) && (e.Key != Key.Escape) &&
                (e.Key != Key.Up) && (e.Key != Key.Down))
            {
                e.Handled = true;
            }
        }
    }
}
