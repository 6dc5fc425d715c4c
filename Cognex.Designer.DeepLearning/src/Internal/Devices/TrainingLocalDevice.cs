/*
 * Local training device. The constructor decides whether local training should connect and, if so,
 * requires the local trainer license or aborts startup. Connecting builds a ViDi2 training control
 * over the workspace directory from the registered local device parameters and chooses GPU
 * settings. When requested and licensed, it also applies an optimized GPU memory setting. The
 * control field is the shared state: the check, the connection status and both version properties
 * all read from it.
 */
using System;
using System.Linq;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning.Properties;
using Cognex.ServiceLocator;
using ViDi2.Training.Local;
using ViDi2.Remote.Client;
using ViDi2.Training.Remote.Client.Http;
using ViDi2.UI;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
   [TypeName("TrainingLocalDevice")]
   [Category(typeof(Resources), "DeepLearning")]
   [Parameter(typeof(Resources), -97, "RuntimeLocalDevice", "AdvancedParameters", typeof(string), "TrainingLocalDevice", "LocalDeviceEditor")]
   public class TrainingLocalDevice : TrainingDevice, ILocalDevice
   {
      /// <summary>
      /// Defaults to true, so without a registered parameters service the license is checked and
      /// connecting proceeds.
      /// </summary>
      private bool _connectLocalTrainingDevice = true;

      public TrainingLocalDevice()
      {
         var localDeviceParametersService = Locator.Current.GetInstanceOrDefault< LocalDeviceParametersService >();
         if (localDeviceParametersService != null)
         {
            _connectLocalTrainingDevice = localDeviceParametersService.ConnectLocalTrainingDevice;
         }

         // When local connecting is turned off, the license test is skipped and construction
         // succeeds without the license.
         if (_connectLocalTrainingDevice && !ViDi2.Common.Dongle.Instance.TestViDiProductCode(
            ViDi2.Common.Dongle.ProductCode.LocalTrainer))
         {
            throw new AbortStartupException(Resources.MissingLicense, true);
         }
      }

      /// <summary>
      /// The setter ignores values, so a loaded value is discarded. The getter returns null until a
      /// control exists.
      /// </summary>
      [Saved]
      public string WrapperVersion
      {
         get { return control != null ? control.DotNETWrapperVersion.ToString() : null; }
         set { }
      }

      [Saved]
      public string LibraryVersion
      {
         get { return control != null ? control.CLibraryVersion.ToString() : null; }
         set { }
      }

      /// <summary>
      /// The lookup runs on every access. First throws if no LocalDeviceParametersService component
      /// is registered; in InternalConnect that happens inside the try, so the message lands in the
      /// status.
      /// </summary>
      public LocalDeviceParametersService Parameters
      {
         get
         {
            return Locator.Current.GetInstance< IRegister>().FindComponents<LocalDeviceParametersService>().First();
         }
      }

      protected override bool InternalCheck()
      {
         return control != null;
      }

      protected override bool InternalIsConnected()
      {
         return control != null;
      }

      protected override void InternalConnect()
      {
         // When a control already exists or local connecting is off, only the base call runs.
         if (control == null && _connectLocalTrainingDevice)
         {
            try
            {
               var workspaceDirectory = new WorkspaceDirectory();
               workspaceDirectory.Path = Parameters.WorkspacesPath.LocalPath;
               var libraryAccess = new LibraryAccess(workspaceDirectory);
               // Either display string selects the GPU mode cast from -1 with a null GPU list. Any
               // other value uses the configured mode and a copy of the configured GPU list.
               if (Parameters.GpuDisplayString == "-1" || Parameters.GpuDisplayString == "CPU")
               {
                  control = new Control(libraryAccess, (ViDi2.GpuMode)(-1), null, Parameters.ActivateDebugLogs);
               }
               else
               {
                  control = new Control(libraryAccess, Parameters.GpuMode, Parameters.GpuList.ToList(), Parameters.ActivateDebugLogs);
               }

               if (Parameters.OptimizedGpuMemoryOverride)
               {
                  // Either optimizer license is enough to apply the byte count. Without one, a
                  // positive count logs the missing-license message and returns before
                  // base.InternalConnect, leaving the new control in place. A count of zero or
                  // less continues on to the base call.
                  if (ViDi2.Common.Dongle.Instance.TestViDiProductCode(ViDi2.Common.Dongle.ProductCode.GpuMemoryOptimizer7) ||
                      ViDi2.Common.Dongle.Instance.TestViDiProductCode(ViDi2.Common.Dongle.ProductCode.GpuMemoryOptimizer12))
                  {
                     (this.control as Control).OptimizedGPUMemory(Parameters.OptimizedGpuMemoryBytes);
                  }
                  else if (Parameters.OptimizedGpuMemoryBytes > 0)
                  {
                     SystemLogger.Write(Resources.OptimizedGpuMemoryMissingLicense);
                     return;
                  }
               }
            }
            catch (Exception ex)
            {
               _status = ex.Message;
               // Status keeps the message so the device view can show why connecting failed before
               // the exception propagates; the failed control is dropped so a later connect retries.
               control?.Dispose();
               control = null;
               throw ex;
            }
         }

         base.InternalConnect();
      }

      /// <summary>
      /// A fixed string, so every instance reports the same UID.
      /// </summary>
      protected override string GetUID()
      {
         return "TrainingDevice";
      }
   }

}
