namespace Cognex.Designer.DeepLearning.Internal.Interfaces
{
    /// <summary>
    /// Interface for factories that make ManageWorkspaceFiles objects
    /// </summary>
    internal interface IManageWorkspaceFilesFactory
    {
        /// <summary>
        /// Builds a workspace file manager that loads through the given list manager and reports
        /// failures to the given error logger.
        /// </summary>
        IManageWorkspaceFiles Create(IAddWorkspaceFromFileToList addFromFileToListManager, ILogErrors errorLogger);
    }
}
