/*
 * Exposes what a deep learning block editor works with: its sub-task and block, and the database
 * explorer, viewer and overview views.
 */
using ViDi2.Training.UI;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Document
{
    public interface IDeepLearningBlockEditor
    {
        IDeepLearningSubTask SubTask { get; }

        IDeepLearningBlockBase Block { get; }

        IDatabaseExplorer DatabaseExplorer { get; }

        IViewer Viewer { get; }

        IDatabaseOverview DatabaseOverview { get; }
    }
}
