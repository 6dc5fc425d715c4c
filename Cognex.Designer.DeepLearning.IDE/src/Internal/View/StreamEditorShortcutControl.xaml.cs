/*
 * Hosts the stream editor for one deep learning sub-task and the inline box used to rename that
 * stream. Setting Value disposes the current StreamEditorViewModel and, when the new value is not
 * null, builds a replacement from it and a mode provider taken from the service locator. The root
 * content uses the control itself as its DataContext, so the markup binds to Value,
 * ButtonDockLocation and StreamEditorViewModel. Enter, Escape and loss of focus all go through
 * CommitStreamNameChanges, which a flag limits to one rename per edit.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel;
using Cognex.Designer.Editor.Modes;
using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// Interaction logic for StreamEditorShortcutControl.xaml
    /// </summary>
    public partial class StreamEditorShortcutControl : UserControl, INotifyPropertyChanged
    {
        #region Static members

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(IDeepLearningSubTask), typeof(StreamEditorShortcutControl), new PropertyMetadata(default(IDeepLearningSubTask), OnValueChangedCallback));

        public static readonly DependencyProperty ButtonDockLocationProperty = DependencyProperty.Register(
            "ButtonDockLocation", typeof(Dock), typeof(StreamEditorShortcutControl), new PropertyMetadata(Dock.Bottom));

        private static void OnValueChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var thisControl = sender as StreamEditorShortcutControl;
            if (thisControl != null)
            {
                // The old view model is disposed and cleared first, so a null Value leaves no view
                // model behind; the setter raises PropertyChanged so bindings drop it.
                thisControl.StreamEditorViewModel?.Dispose();
                thisControl.StreamEditorViewModel = null;

                if (thisControl.Value != null)
                {
                    // The mode provider is looked up again on every change of Value rather than
                    // cached.
                    var modeProvider = Locator.Current.GetInstance<IDevEnvModeProvider>();
                    thisControl.StreamEditorViewModel = new StreamEditorViewModel(thisControl.Value, modeProvider);
                }
            }
        }
        #endregion

        private StreamEditorViewModel _streamEditorVm;
        /// <summary>
        /// Set by the first commit of an edit and cleared only when the box loses focus. Enter
        /// followed by loss of focus therefore renames only once.
        /// </summary>
        private bool _hasBeenRenamed = false;

        public StreamEditorShortcutControl()
        {
            InitializeComponent();
            (Content as FrameworkElement).DataContext = this;
        }

        public IDeepLearningSubTask Value
        {
            get { return (IDeepLearningSubTask)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Dock ButtonDockLocation
        {
            get { return (Dock)GetValue(ButtonDockLocationProperty); }
            set { SetValue(ButtonDockLocationProperty, value); }
        }

        public StreamEditorViewModel StreamEditorViewModel
        {
            get
            {
                return this._streamEditorVm;
            }
            set
            {
                this._streamEditorVm = value;
                this.OnPropertyChanged();
            }
        }

        public void CommitStreamNameChanges(string newName)
        {
            // Nothing happens when the sub-task has no training workspace. In that case the flag
            // also stays unset.
            if (!_hasBeenRenamed && this.Value?.TrainingWorkspace != null)
            {
                StreamEditorViewModel?.RenameStream(newName);
                _hasBeenRenamed = true;
            }
        }

        private void streamRenameBox_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitStreamNameChanges((sender as TextBox).Text);
            // Reset after the commit so that the next time the box is edited, a rename can happen
            // again.
            _hasBeenRenamed = false;
        }

        private void StreamRenameBox_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox.IsVisible)
            {
                // Focus moves into the box as soon as it is shown, so the user can type right away
                // and a later loss of focus commits the text.
                textBox.Focus();
            }
        }

        /// <summary>
        /// Event listener for key presses in the  stream rename box.
        /// If Enter key is pressed, commit changes happens.
        /// If Escape is pressed, stream rename is cancelled
        /// </summary>
        /// <param name="sender">Object that raised the event, expected be the rename TextBox</param>
        /// <param name="e">Relevant event info</param>
        private void streamRenameBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Passing an empty string sets the flag. The loss of focus that follows then skips
                // the rename with the typed text.
                this.CommitStreamNameChanges(string.Empty);
                return;
            }
            if (e.Key == Key.Return)
            {
                this.CommitStreamNameChanges((sender as TextBox).Text);
            }
        }

        /// <summary>
        /// Runs the binding's validation on every keystroke without writing the text back to the
        /// source.
        /// </summary>
        private void StreamRenameBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as TextBox).GetBindingExpression(TextBox.TextProperty)?.ValidateWithoutUpdate();
        }

        /// <summary>
        /// Event signaled when a property value change occurs
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Invokes PropertyChanged event. 
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The handler is copied to a local so that it cannot become null between the check and
            // the call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
