/*
 * Adds an explorer context menu entry that opens the record editor for a deep learning sub task.
 * The entry is shown for any DeepLearningSubTaskBase but enabled only once that sub task has a
 * training workspace. When chosen, it asks the located document manager for the editor stored
 * under the record path.
 */
using System.Composition;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal.TypeLoader;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.Explorer.ContextMenu;
using Cognex.Designer.IDE.Explorer.Internal.MenuItems;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.IDE.VisionPro.Internal.Document;
using Cognex.Designer.DeepLearning.IDE.VisionPro.Properties;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.IDE.VisionPro.Internal.Explorer.ContextMenu
{
    /// <summary>
    /// Open the records of a deep learning sub task
    /// </summary>
    [ExportContextMenuEntry(typeof(Resources), "ViewRecords", OrderSet = 3, CategorySet = "0New")]
    [Shared]
    public class ViewRecordMenuItem : SingleSubjectMenuItem
    {
        private readonly IDocumentManager _documentManager;
        private readonly ISupportedTypes _supportedTypes;

        [ImportingConstructor]
        public ViewRecordMenuItem(IDocumentManager documentManager, IDevEnvModeProvider modeProvider, ISupportedTypes supportedTypes) : base(modeProvider)
        {
            _documentManager = documentManager;
            _supportedTypes = supportedTypes;
      
        }

        /// <summary>
        /// Start the context menu choice
        /// </summary>
        protected override void InternalExecuteDefault(object subject)
        {
            var subTask = subject as DeepLearningSubTaskBase;
            // A subject that is not a DeepLearningSubTaskBase is passed as null; the record
            // provider's CanOpen accepts only a DeepLearningVisionProSubTask with this path.
            Locator.Current.GetInstance<IDocumentManager>().GetEditor(subTask, DeepLearningRecordDocumentProvider.RecordEditorPath, true);
        }

        protected override bool InternalGetIsVisible(object subject)
        {
            return subject is DeepLearningSubTaskBase;                   
        }

        protected override bool InternalGetIsEnabled(object subject)
        {
            var subTask = subject as DeepLearningSubTaskBase;
            // Null subjects and subjects of other types fail the cast and leave the entry
            // disabled, as does a sub task with no training workspace.
            return subTask != null && subTask.TrainingWorkspace != null;
        }
    }
}
