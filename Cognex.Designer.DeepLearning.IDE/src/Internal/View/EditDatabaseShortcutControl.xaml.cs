/*
 * Inspector control holding the button that opens a subtask's database editor. The subtask arrives
 * through the read-only Value dependency property, which a type editor binds to through
 * ValueProperty. Clicking asks the document manager for the editor at
 * DeepLearningBlockDocumentProvider.DatabasePath. That is the same path
 * DeepLearningSubTaskEditorHandler uses when it closes database editors.
 */
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.Designer.IDE.Documents;
using System.Windows;
using System.Windows.Controls;
using ServiceLocatorCore = Cognex.ServiceLocator.Locator;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// Contains the control with the Database-editor button in the Inspector.
    /// </summary>
    public partial class EditDatabaseShortcutControl : UserControl
    {
        public EditDatabaseShortcutControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Has a null default, and the CLR wrapper has no setter, so the value can only be set
        /// through SetValue or a binding.
        /// </summary>
        public static DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DeepLearningSubTaskBase), typeof(EditDatabaseShortcutControl), new PropertyMetadata(null));

        public DeepLearningSubTaskBase Value
        {
            get
            {
                return (DeepLearningSubTaskBase)GetValue(ValueProperty);
            }
        }

        private void ShowDatabaseEditor(object sender, RoutedEventArgs e)
        {
            var documentManager = ServiceLocatorCore.Current.GetInstance<IDocumentManager>();
            // Uses the subtask currently held in Value, which can be null if nothing has been
            // bound yet.
            documentManager.GetEditor(Value, DeepLearningBlockDocumentProvider.DatabasePath, true);
        }
    }
}
