/*
 * Clears the selected-element list of the editor that the document manager currently shows, but
 * only when that editor is a sequence editor whose model is a deep learning sub-task. Otherwise it
 * does nothing.
 */
using System.Collections.ObjectModel;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.Sequences.IDE.Internal.Controls;
using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Actions
{
  public class
    DeepLearningSubTaskEditorSelectionService : ISelectionService
  {
    /// <summary>
    ///   Clears the selected elements.
    /// </summary>
    public void ClearSelectedElements()
    {
      var sequenceEditor = Locator.Current.GetInstance<IDocumentManager>().CurrentDocument as SequenceEditor;
      // The cast assumes SelectedElements is an ObservableCollection<object>; if the current
      // document is not a SequenceEditor, the null-conditional makes the test false.
      if (sequenceEditor?.ViewModel.Model is IDeepLearningSubTask)
        ((ObservableCollection<object>) sequenceEditor.ViewModel.SelectedElements).Clear();
    }
  }
}
