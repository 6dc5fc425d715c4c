/*
 * Runs startup for the deep learning IDE module. The constructor merges the engine's default WPF
 * style dictionary into the application resources and gives the application dispatcher to the
 * registered ApplicationDispatcher. Both steps are skipped when there is no WPF application.
 * Initialize registers the local runtime driver when licensed, sets up the engine's own service
 * locator if needed, and registers the viewer view model factory in it.
 */
using System;
using System.Windows;

using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.Internal;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.Devices;
using Cognex.Diagnostics.Logging;
using Cognex.ServiceLocator;

using ViDi2.Common;

namespace Cognex.Designer.DeepLearning.IDE.Internal
{
    /// <summary>
    /// Initialization entrypoint.
    /// </summary>
    internal class Initialization : IInitialization
    {
        /// <summary>
        /// Shared by all instances; used here only to trace driver registration.
        /// </summary>
        private static readonly ILogger Logger = Diagnostics.Logging.LogManager.GetLogger("Cognex.Designer.DeepLearning.Internal.Init.Initialization");

        /// <summary>
        /// Constructor
        /// </summary>
        public Initialization()
        {
            // With no current WPF application, the null-conditional skips the merge and no
            // exception is raised.
            System.Windows.Application.Current?.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/ViDi.NET.UI;component/Styles/DefaultStyle.xaml", UriKind.Absolute) });

            var appDispatcher = Locator.Current.GetInstanceOrDefault<ApplicationDispatcher>();
            if (appDispatcher != null)
            {
                // Without an application this sets the dispatcher to null.
                appDispatcher.Dispatcher = System.Windows.Application.Current?.Dispatcher;
            }
        }

        /// <summary>Initializes this instance.</summary>
        /// <returns>True on success</returns>
        public bool Initialize()
        {
            RegisterDeviceDrivers();

            // The locator is set up only once; this guard keeps an already initialized locator.
            if (!ViDi2.Common.Utilities.ServiceLocator.IsInitialized)
            {
                ViDi2.UI.ViDiSuiteServiceLocator.Initialize();
            }

            // The tool view models ask the engine's locator for the viewer of a database.
            ViDi2.Common.Utilities.ServiceLocator.Instance.Register<ViDi2.Training.UI.ViewModels.IViewerViewModelFactory>(() => new Controls.ViewModels.Viewer.ViewerViewModelFactory());
            // Always reports success; no step here returns a failure.
            return true;
        }

        static void RegisterDeviceDrivers()
        {
            Logger.Trace("Registering Devices");
            // The association is added only when the dongle licenses the Runtime product code.
            // Otherwise no association is registered for the category reported by
            // DeepLearningDeviceScanner.
            if (ViDi2.Common.Dongle.Instance.TestViDiProductCode(ViDi2.Common.Dongle.ProductCode.Runtime))
            {
                // Note the following Resource entries should match the strings in DeepLearningDeviceScanner.cs
                DriverAssociations.AddDriverAssociation(Resources.DeepLearningRuntime, Resources.RuntimeLocal, "Default", typeof(RuntimeLocalDevice),
                    new DriverConnectionOptions(DriverConnectionOptions.ConnectOptions.AutoConnect, DriverConnectionOptions.DisconnectOptions.Disabled))
                    ;
            }
        }
    }
}
