/*
 * Runtime-device base that keys each instance's UID on its hash code and relaxes the connection
 * check inherited from ComputeDevice.
 */
using ViDi2.Runtime;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// Abstract base class for runtime devices.
    /// </summary>
    public abstract class RuntimeDevice : ComputeDevice<IControl>, IRuntimeDevice
    {
        #region Construction and Disposal

        /// <summary>
        /// Constructor.
        /// </summary>
        public RuntimeDevice() : base()
        {
        }

        #endregion

        #region Implementation of DeviceBase

        protected override string GetUID()
        {
            // RuntimeLocalDevice overrides this with a fixed UID.
            return $"RuntimeDevice:{GetHashCode()}";
        }

        protected override bool InternalCheck()
        {
            // Skips ComputeDevice's null-control test; RuntimeLocalDevice restores it.
            return true;
        }

        #endregion
    }
}
