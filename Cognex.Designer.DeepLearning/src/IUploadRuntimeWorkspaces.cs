namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Interface for objects that can upload runtime workspaces
    /// </summary>
    public interface IUploadRuntimeWorkspaces
    {
        /// <summary>
        /// Uploads a runtime workspace from a file
        /// </summary>
        /// <param name="runtimeWorkspaceFilePath">Path to the runtime workspace file</param>
        /// <returns>Result of the upload</returns>
        string UploadRuntimeWorkspace(string runtimeWorkspaceFilePath);
    }
}
