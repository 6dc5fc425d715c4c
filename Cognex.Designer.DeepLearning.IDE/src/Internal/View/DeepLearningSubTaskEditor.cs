/*
 * Registers two type editors for DeepLearningSubTaskBase: "StreamEditor" shows a
 * StreamEditorShortcutControl and "DLSubTask" shows an EditDatabaseShortcutControl. Each points
 * the editor's ValueProperty at its control's dependency property, which is how the edited subtask
 * reaches that control.
 */
using Cognex.Designer.DeepLearning.IDE.Internal.View;
using Cognex.Designer.IDE.TypeEditors;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    [ExportTypeEditor("StreamEditor", typeof(DeepLearningSubTaskBase))]
    public class DeepLearningSubTaskEditorStream : TypeEditor<StreamEditorShortcutControl>
    {
        protected override void SetValueDependencyProperty()
        {
            ValueProperty = StreamEditorShortcutControl.ValueProperty;
        }
    }
    /// <summary>
    /// Contains the editorcontrol with the button to open the database editor.
    /// </summary>
    [ExportTypeEditor("DLSubTask", typeof(DeepLearningSubTaskBase))]
    public class DeepLearningSubTaskEditor : TypeEditor<EditDatabaseShortcutControl>
    {
        protected override void SetValueDependencyProperty()
        {
            ValueProperty = EditDatabaseShortcutControl.ValueProperty;
        }
    }
}
