/*
 * Builds a new WorkspaceFilesManager on each call, passing the workspace-adding owner and the
 * error logger through unchanged.
 */
using Cognex.Designer.DeepLearning.Internal.Interfaces;

namespace Cognex.Designer.DeepLearning.Internal
{
    internal class WorkspaceFilesManagerFactory : IManageWorkspaceFilesFactory
    {
        public IManageWorkspaceFiles Create(IAddWorkspaceFromFileToList addFromFileToListManager, ILogErrors errorLogger)
        {
            return new WorkspaceFilesManager(addFromFileToListManager, errorLogger);
        }
    }
}
