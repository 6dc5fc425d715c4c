using Cognex.Designer.Core.Project;
using Cognex.Designer.DeepLearning.Internal.Interfaces;
using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.Internal
{
    internal class ProjectSourceDataProvider : IProvideProjectSourceData
    {
        public string LocalProjectPath
        {
            get
            {
                // Cannot use ServiceLocator.Instance here as it throws an exception on error, which breaks our use case here.
                return Locator.Current.GetInstance<IProjectSource>()?.ProjectPath?.LocalPath;
            }
        }
    }
}
