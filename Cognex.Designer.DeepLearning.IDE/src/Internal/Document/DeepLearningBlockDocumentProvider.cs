/*
 * Supplies deep learning block editors to the document manager as an exported IDocumentProvider.
 * CanOpen decides whether a subject can be opened. CreateDocument builds the editor: a block opens
 * with its parent sub-task, while a sub-task opens only under DatabasePath, with a null block. The
 * provider offers no property or toolbox panels.
 */
using System;
using System.Composition;
using Cognex.Designer.Core;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.ToolWindows;
using Cognex.Designer.Scripting.Internal;
using ViDi.NET.UI.Interfaces;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI.ViewModels;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Document
{
  [Export(typeof(IDocumentProvider))]
  class DeepLearningBlockDocumentProvider: DocumentProvider<IScriptableObject>
  {

    /// <summary>
    /// Path value that asks for a sub-task's database view instead of a block; EditDatabaseMenuItem
    /// passes it when opening the editor.
    /// </summary>
    public static readonly string DatabasePath = "Database";
    [ImportingConstructor]
    public DeepLearningBlockDocumentProvider(IDevEnvModeProvider modeProvider) : base(modeProvider, false)
    {
    }

    public override bool CanOpen(IApplicationComponent subject, string path)
    {
      var deepLearningBlock= subject as DeepLearningBlockBase;
      IDeepLearningSubTask deepLearningTask = subject as IDeepLearningSubTask;
      // For a block, every later check runs against its parent sub-task instead of the subject.
      if (deepLearningBlock?.ParentSubTask != null)
      {
        deepLearningTask = deepLearningBlock.ParentSubTask;
      }

      // Example: a block whose parent has both a training device and a workspace passes for any
      // path. A bare sub-task also needs path equal to DatabasePath.
      if ((deepLearningBlock != null || (deepLearningTask != null && path == DatabasePath)) && (deepLearningBlock?.ParentSubTask ?? deepLearningTask)?.TrainingDevice != null && deepLearningTask.TrainingWorkspace != null)
        return true;
      return false;
    }

    public override DocumentEditor CreateDocument(IApplicationComponent subject, string path)
    {
     // Any other subject, or a sub-task opened under a different path, throws ArgumentException.
     // The editor then gets Path and Subject set.
     var editor = 
        subject is DeepLearningBlockBase
          ? new DeepLearningBlockEditor(ModeProvider, ((DeepLearningBlockBase) subject).ParentSubTask, (DeepLearningBlockBase) subject)
          : (subject is DeepLearningSubTaskBase &&  path == DatabasePath)
            ? new DeepLearningBlockEditor(ModeProvider, (DeepLearningSubTaskBase) subject, null)
            : throw new ArgumentException(nameof(subject));

     editor.Path = path;
     editor.Subject = subject;
     return editor;
    }

    protected override EditorContent GetPropertyEdit()
    {
      return null;
    }

    protected override EditorContent GetToolboxEdit()
    {
      return null;
    }

  }
}
