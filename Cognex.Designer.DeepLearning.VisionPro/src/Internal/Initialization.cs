/*
 * Prepares the deep learning support for VisionPro when the host initializes it. Initialize maps
 * the type name "vproimage[]" to ICogImage arrays, makes sure the ViDi2 service locator is set up,
 * and registers a deployment service factory in it. The runtime block later resolves that service
 * through the ViDi2 locator. The constructor attaches empty handlers to deployment events only
 * when a deployment status is available and reports not deployed.
 */
using Cognex.Designer.DeepLearning.Internal;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.Diagnostics.Logging;
using Cognex.ServiceLocator;
using System;

namespace Cognex.Designer.DeepLearning.VisionPro.Internal
{
  internal class Initialization : Core.IInitialization
  {
    private static readonly ILogger Logger = LogManager.GetLogger("Cognex.Designer.DeepLearning.Internal.Init.Initialization");

    public bool Initialize()
    {
      RegisterDeviceDrivers();
      Core.ObjectModel.Internal.SystemTypeResolver.Add("vproimage[]", typeof(Cognex.VisionPro.ICogImage[]));

      if (!ViDi2.Common.Utilities.ServiceLocator.IsInitialized)
      {
        // this needs to be done here to make sure our implementation does not get bypassed by the SDK default implementation
        ViDi2.UI.ViDiSuiteServiceLocator.Initialize();
      }

      // The delegate reads the Designer locator when it is invoked, so it returns null when no
      // deployment service is registered there.
      ViDi2.Common.Utilities.ServiceLocator.Instance.Register<IDeploymentService>(() => ServiceLocator.Locator.Current.GetInstanceOrDefault<IDeploymentService>());

      // Reports success on every call; no step here returns false.
      return true;
    }

    private static void RegisterDeviceDrivers()
    {
      // Not relevant in VisionPro
    }

    public Initialization()
    {
      var deploymentStatus = ServiceLocator.Locator.Current.GetInstanceOrDefault<IDeploymentStatus>();
      // With no status service, or once already deployed, no handlers are attached.
      if (deploymentStatus != null && deploymentStatus.IsDeployed == false)
      {
        var deploymentService = ServiceLocator.Locator.Current.GetInstanceOrDefault<IDeploymentService>();
        if (deploymentService != null)
        {
          deploymentService.Deploying += Deploying;
          deploymentService.Deployed += Deployed;
          deploymentService.DeploymentFailed += DeploymentFailed;
        }
      }
    }

    private void DeploymentFailed(object sender, Exception e)
    {
      // Not relevant in VisionPro
    }

    private void Deployed(object sender, IDeploymentSettings e)
    {
      // Not relevant in VisionPro
    }

    private void Deploying(object sender, IDeploymentSettings e)
    {
      // Not relevant in VisionPro
    }
  }
}
