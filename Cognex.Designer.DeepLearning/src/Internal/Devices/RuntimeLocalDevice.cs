using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning.Properties;
using Cognex.ServiceLocator;
using System.Linq;
using ViDi2.Common;
using ViDi2.Runtime;
using ViDi2.Runtime.Local;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// Runtime Device running inside the current process.
    /// </summary>
    [TypeName("RuntimeLocalDevice"), Category(typeof(Resources), "DeepLearning"), Parameter(typeof(Resources), -97, "RuntimeLocalDevice", "AdvancedParameters", typeof(string), "RuntimeLocalDevice", "LocalDeviceEditor")]
    public class RuntimeLocalDevice : RuntimeDevice, ILocalDevice
    {
        #region Properties

        /// <summary>
        /// Fixed project address under which the in-process runtime device is referenced.
        /// </summary>
        public static string Address => "Devices.LocalRuntime";

        public LocalDeviceParametersService Parameters
        {
            // Looks the service up on every access; First throws if no parameters service is
            // registered.
            get
            {
                var register = Locator.Current.GetInstance<IRegister>();
                return register.FindComponents<LocalDeviceParametersService>().First();
            }
        }

        /// <summary>
        /// Major.Minor version of the Open Graph API DotNET wrapper currently used
        /// </summary>
        [Saved]
        public string WrapperVersion
        {
            // Null while disconnected, because the version comes from the live control.
            get => control?.DotNETWrapperVersion?.ToString();
            // Setter ignores input; the saved value is informational only.
            set { }
        }

        /// <summary>
        /// Major.Minor version of the library version currently used
        /// </summary>
        [Saved]
        public string LibraryVersion
        {
            get => control?.CLibraryVersion?.ToString();
            set { }
        }
        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        public RuntimeLocalDevice() : base()
        {
            // A CPU runtime licence is required even to construct the device; without it startup
            // aborts.
            if (!Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.ViDiRuntimeCPU))
                throw new AbortStartupException(Resources.MissingLicense, true);
        }

        #endregion

        /// <summary>
        /// Indicates if the control can reconnect.
        /// </summary>
        /// <returns>Can reconnect</returns>
        public override bool CanReconnect()
        {
            // The local control is never reconnected in place.
            return false;
        }

        /// <summary>
        /// Check if the device is connected and ready to use.
        /// </summary>
        /// <returns>Indicates if the device is connected and usable.</returns>
        protected override bool InternalCheck()
        {
            return control != null;
        }

        /// <summary>
        /// Check if the device is connected.
        /// </summary>
        /// <returns></returns>
        protected override bool InternalIsConnected()
        {
            return control != null;
        }

        /// <summary>
        /// Connect the device.
        /// </summary>
        /// <returns></returns>
        protected override void InternalConnect()
        {
            // Connecting twice keeps the existing control rather than creating a second one.
            if (control == null)
            {
                try
                {
                    LibraryAccess libraryAccess = new LibraryAccess();
                    // Control is assigned before the GPU memory step, so the device counts as
                    // connected even if that step returns early.
                    control = new Control(libraryAccess, ViDi2.GpuMode.Optimal, null, false, ViDi2.CudaLoadMode.Static);

                    // The override only applies when enabled; otherwise the workspace's own GPU
                    // memory setting is used.
                    if (Parameters.OptimizedGpuMemoryOverride)
                    {
                        if (Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.ViDiRuntimeGPU) ||
                            Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.ViDiRuntimeGPUGO))
                        {
                            (control as Control).OptimizedGPUMemory(Parameters.OptimizedGpuMemoryBytes);
                        }
                        else if (Parameters.OptimizedGpuMemoryBytes > 0)
                        {
                            // An unlicensed override with a nonzero size is logged, and the base
                            // connect is skipped by the return below.
                            SystemLogger.Write(Resources.OptimizedGpuMemoryMissingLicense);
                            return;
                        }
                    }
                }
                catch (ViDi2.Exception e)
                {
                    // Keeps the engine error visible through Status before rethrowing; the failed
                    // control is dropped so a later connect retries.
                    _status = e.Message ?? "";
                    control?.Dispose();
                    control = null;
                    throw e;
                }
            }

            base.InternalConnect();
        }

        protected override string GetUID()
        {
            // Constant ID, unlike the base class, so there is one shared identity for the local
            // device.
            return "RuntimeDevice";
        }
    }
}
