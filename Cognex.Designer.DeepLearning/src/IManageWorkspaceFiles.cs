namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Interface for managing deep learning project file path changes
    /// </summary>
    public interface IManageWorkspaceFiles : IUploadRuntimeWorkspaces
    {
        /// <summary>
        /// Perform necessary file operations based on changing names 
        /// </summary>
        /// <param name="previousWorkspaceName">Workspace name before it changed</param>
        /// <param name="newWorkspaceName">Workspace name after it changed</param>
        void OnWorkspaceChanged(string previousWorkspaceName, string newWorkspaceName);

        /// <summary>
        /// Perform necessary operations on Save 
        /// </summary>
        void OnSave();

        /// <summary>
        /// Perform necessary operations on stop
        /// </summary>
        void OnStop();

        /// <summary>
        /// Get the path to where the runtime version of the workspace will be stored
        /// </summary>
        /// <param name="workspaceName">Name of the workspace</param>
        /// <returns>Path to where the runtime version of the workspace will be stored</returns>
        string GetRuntimeWorkspacePath(string workspaceName);
    }
}
