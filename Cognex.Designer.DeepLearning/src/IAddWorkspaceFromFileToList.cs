using ViDi2.Runtime;

namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Interface for objects that can load a Workspace from a file path
    /// </summary>
    public interface IAddWorkspaceFromFileToList
    {
        /// <summary>
        /// Add Workspace to runtime list
        /// </summary>
        /// <param name="filePath">Path to workspace file</param>
        /// <returns>Indicates status</returns>
        IWorkspace AddWorkspaceFromFileToList(string filePath);
    }
}
