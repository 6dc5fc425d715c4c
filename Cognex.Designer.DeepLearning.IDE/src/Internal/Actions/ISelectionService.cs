/*
 * Declares a service whose single operation clears the current set of selected elements.
 */
namespace Cognex.Designer.DeepLearning.IDE.Internal.Actions
{
    public interface ISelectionService
    {
        void ClearSelectedElements();
    }
}
