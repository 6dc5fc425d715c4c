/*
 * Checks what plug-in start-up leaves in place once a TestHost exists. Type names, including the
 * array alias, resolve through the system type resolver. The engine's locator holds the services
 * that runtime blocks reach through it.
 */
using System.IO;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Internal.Interfaces;
using Cognex.Designer.VisionPro.Interfaces;
using Xunit;
using EngineLocator = ViDi2.Common.Utilities.ServiceLocator;

namespace DeepLearning.Tests
{
    public class PluginStartTests
    {
        [Fact]
        public void InitializationRegistersTypesAndEngineServices()
        {
            using (var host = new TestHost(withDevices: false))
            {
                Assert.Equal(typeof(ViDi2.IMarking), SystemTypeResolver.TypeFromName("ViDi2.IMarking"));
                Assert.Equal(typeof(Cognex.VisionPro.ICogImage[]), SystemTypeResolver.TypeFromName("vproimage[]"));

                // The runtime blocks reach the deep-learning service and the file services through the engine's locator.
                Assert.Same(host.Service, EngineLocator.Instance.GetExistingInstance<IDeepLearningServiceProvider>().GetService());
                var files = EngineLocator.Instance.GetExistingInstance<IProvideFileOperations>();
                // Asking twice returns the same file-operations instance.
                Assert.Same(files, EngineLocator.Instance.GetExistingInstance<IProvideFileOperations>());
                // Combining the engine-side project path with RuntimeWorkspaces gives the folder
                // under the host's project path.
                Assert.Equal(Path.Combine(host.App.ProjectSource.ProjectPath.LocalPath, "RuntimeWorkspaces"),
                    files.CombinePaths(EngineLocator.Instance.GetExistingInstance<IProvideProjectSourceData>().LocalProjectPath, "RuntimeWorkspaces"));
                // The deployment service registered with the engine is the host's own.
                Assert.Same(host.Deployment, EngineLocator.Instance.GetExistingInstanceOrDefault<IDeploymentService>());
            }
        }
    }
}
