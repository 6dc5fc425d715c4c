/*
 * Provides a device scanner for the deep learning category that does no live scan and instead
 * reports at most one fixed local runtime address. A subclass decides through
 * CanCreateRuntimeDevice whether that address is offered. The category and driver name set on the
 * address match the driver association that Initialization registers, which is how the reported
 * address is tied to a driver.
 */
#region Using Directives
using System.Collections.Generic;

using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.Devices;
using Cognex.Designer.Devices.Internal;
#endregion

namespace Cognex.Designer.DeepLearning.BS.Internal.Devices
{
    public abstract class DeepLearningDeviceScanner : DeviceScanner
    {
        #region Abstracts
        /// <summary>
        /// Gate for GetDefaultConnections: when it returns false, no default address is reported.
        /// </summary>
        public abstract bool CanCreateRuntimeDevice();
        #endregion

        public DeepLearningDeviceScanner()
        {
        }

        #region Base Class method overrides
        protected override string GetCategory()
        {
            return Resources.DeepLearning;
        }

        protected override void InternalScan()
        {
            //Not implemented
        }

        //Gets the default connections
        public override DeviceAddress[] GetDefaultConnections()
        {
            // Collected in a list so the method returns an empty array rather than null when the
            // gate is closed.
            var deviceAddresses = new List<DeviceAddress>();
            if (CanCreateRuntimeDevice())
            {
                var deviceAddress = CreateNewDeviceAddress();
                // Note all these strings need to Resource entries because they are used for DriverAssociations.AddDriverAssociation in DeepLearning.IDE.
                deviceAddress.DeviceCategory = Resources.RuntimeLocal;
                // The UID, display name and "Name" parameter are fixed, so a scanner offers at
                // most this one runtime address.
                deviceAddress.UID = "RuntimeDevice";
                deviceAddress.DisplayName = "LocalRuntime";
                deviceAddress.DefaultDriverName = "Default";
                deviceAddress.ExtendedParameters.Add("Name", "LocalRuntime");
                deviceAddresses.Add(deviceAddress);
            }

            return deviceAddresses.ToArray();
        }
        #endregion
    }
}
