/*
 * Context-menu entry that exports a sub-task's runtime workspace through
 * TrainingWorkspaceActions.ExportRuntimeWorkspace. It is visible for sub-task subjects except the
 * one open as the current document. It is enabled only when the workspace exists and reports
 * IsReady. Unlike the import and database entries, it does not check the environment mode.
 */
using System.Composition;
using Cognex.Designer.Core.Internal.TypeLoader;
using Cognex.Designer.DeepLearning.IDE.Internal.Actions;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.Explorer.ContextMenu;
using Cognex.Designer.IDE.Explorer.Internal.MenuItems;
using Cognex.Designer.UI.Utils;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI.ViewModels;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Explorer.ContextMenu
{
  [ExportContextMenuEntry(typeof(Resources), nameof(Resources.ExportRuntimeWorkspace), CategorySet = "0New", OrderSet = 1)]
  [Shared]
  public class ExportRuntimeWorkspaceMenuItem : SingleSubjectMenuItem
  {
    private readonly IDocumentManager _documentManager;
    private readonly ISupportedTypes _supportedTypes;
    private readonly IBackgroundWaiter _waiter;


    [ImportingConstructor]
    public ExportRuntimeWorkspaceMenuItem(
      IDocumentManager documentManager,
      Editor.Modes.IDevEnvModeProvider modeProvider,
      ISupportedTypes supportedTypes,
      IBackgroundWaiter waiter) : base(modeProvider)
    {
      _documentManager = documentManager;
      _supportedTypes = supportedTypes;
      _waiter = waiter;
    }
    protected override void InternalExecuteDefault(object subject)
    {
      TrainingWorkspaceActions.ExportRuntimeWorkspace(subject as DeepLearningSubTaskBase);
    }

    protected override bool InternalGetIsVisible(object subject)
    {
      // Hidden for the subject of the current document, when a document is open.
      return subject is DeepLearningSubTaskBase && _documentManager.CurrentDocument?.Subject != subject;
    }

    protected override bool InternalGetIsEnabled(object subject)
    {
      var subTask = subject as DeepLearningSubTaskBase;

      // The null check short-circuits before IsReady is read, so a sub-task with no workspace
      // gives false instead of throwing. A workspace that exists but is not ready also gives
      // false.
      return subTask?.TrainingWorkspace != null && subTask.TrainingWorkspace.IsReady;
    }
  }
}
