/*
 * Runs at startup to make the public ViDi2 types resolvable by full name and to register the
 * services this module fetches from the ViDi2 service locator. The Register calls must happen
 * before any runtime block is constructed, because the block constructor asks the locator for the
 * device reference service, the workspace files manager factory and this provider.
 */
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.DeepLearning.Internal.Interfaces;
using System.Linq;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.UI;
using IInitialization = Cognex.Designer.Core.IInitialization;

namespace Cognex.Designer.DeepLearning.Internal
{
    using ServiceLocator = ViDi2.Common.Utilities.ServiceLocator;

    internal class Initialization : IInitialization
    {
        public bool Initialize()
        {
            InitializeServiceLocator();
            return true;
        }

        private void InitializeServiceLocator()
        {
            // Selects public interfaces, enums and classes from the assembly defining IMarking.
            // The resolver is checked by short name but given namespace plus name as key.
            var typesToRegister = System.Reflection.Assembly.GetAssembly(typeof(IMarking)).GetTypes()
                .Where(x => (x.IsInterface || x.IsEnum || x.IsClass) &&
                x.IsPublic &&
                !SystemTypeResolver.IsTypeAvailable(x.Name));

            foreach (var type in typesToRegister)
            {
                SystemTypeResolver.Add(type.Namespace + "." + type.Name, type);
            }

            // The locator is set up only once. Later runs skip straight to the registrations.
            if (!ServiceLocator.IsInitialized)
            {
                ViDiSuiteServiceLocator.Initialize();
            }

            ServiceLocator.Instance.Register<IDeepLearningServiceProvider>(()=> new DeepLearningServiceProvider());
            ServiceLocator.Instance.Register<IRuntimeDeviceReferenceService>(() => new RuntimeDeviceReferenceService());
            ServiceLocator.Instance.Register<IProvideFileOperations>(() => new NetFileOperationsProvider());
            ServiceLocator.Instance.Register<IProvideProjectSourceData>(() => new ProjectSourceDataProvider());
            ServiceLocator.Instance.Register<IManageWorkspaceFilesFactory>(() => new WorkspaceFilesManagerFactory());
        }
    }
}
