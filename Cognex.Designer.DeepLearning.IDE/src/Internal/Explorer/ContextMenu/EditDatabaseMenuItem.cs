/*
 * Shared context-menu entry that opens a deep learning sub-task's database in an editor. It is
 * shown only for sub-task subjects. It is enabled only when the sub-task has a training workspace
 * and the environment is in programming mode. Executing asks the document manager for an editor on
 * the sub-task under DatabasePath, which DeepLearningBlockDocumentProvider turns into a block
 * editor with a null block.
 */
using System.Composition;
using Cognex.Designer.Core.Internal.TypeLoader;
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.Explorer.ContextMenu;
using Cognex.Designer.IDE.Explorer.Internal.MenuItems;
using Cognex.ServiceLocator;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI.ViewModels;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Explorer.ContextMenu
{
  [ExportContextMenuEntry(typeof(Resources), nameof(Resources.EditDatabase), CategorySet = "0New", OrderSet = 2)]
  [Shared]
  public class EditDatabaseMenuItem : SingleSubjectMenuItem
  {
    private readonly IDocumentManager _documentManager;
    private readonly ISupportedTypes _supportedTypes;

    [ImportingConstructor]
    public EditDatabaseMenuItem(
      IDocumentManager documentManager,
      Editor.Modes.IDevEnvModeProvider modeProvider,
      ISupportedTypes supportedTypes) : base(modeProvider)
    {
      _documentManager = documentManager;
      _supportedTypes = supportedTypes;
    }

    protected override void InternalExecuteDefault(object subject)
    {
      var subTask = subject as DeepLearningSubTaskBase;
      // Goes through the locator's IDocumentManager rather than the injected _documentManager. The
      // remaining arguments are passed to GetEditor as they stand.
      Locator.Current.GetInstance<IDocumentManager>().GetEditor(subTask, DeepLearningBlockDocumentProvider.DatabasePath, true, null);
    }

    protected override bool InternalGetIsVisible(object subject)
    {
      return subject is DeepLearningSubTaskBase;
    }

    protected override bool InternalGetIsEnabled(object subject)
    {
      var subTask = subject as DeepLearningSubTaskBase;

      // A subject that is not a sub-task gives a null subTask, so the result is false.
      return subTask?.TrainingWorkspace != null && ModeProvider.Mode == DevEnvMode.Programming;
    }
  }
}
