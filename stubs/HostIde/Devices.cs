// Stand-in for the host IDE's SDK: device drivers (associations), device scanners and the explorer's device status nodes.
using System;
using System.Collections.Generic;
using Cognex.Designer.Devices.Internal;

namespace Cognex.Designer.Devices
{
    public class DriverConnectionOptions
    {
        public enum ConnectOptions { Manual, AutoConnect }
        public enum DisconnectOptions { Enabled, Disabled }

        public DriverConnectionOptions(ConnectOptions connect, DisconnectOptions disconnect) { Connect = connect; Disconnect = disconnect; }
        public ConnectOptions Connect { get; }
        public DisconnectOptions Disconnect { get; }
    }

    /// <summary>Which device type serves a device category under a driver name.</summary>
    public static class DriverAssociations
    {
        private static readonly List<Tuple<string, string, string, Type, DriverConnectionOptions>> _associations = new List<Tuple<string, string, string, Type, DriverConnectionOptions>>();

        public static void AddDriverAssociation(string family, string deviceCategory, string driverName, Type deviceType, DriverConnectionOptions options)
        {
            lock (_associations)
                _associations.Add(Tuple.Create(family, deviceCategory, driverName, deviceType, options));
        }
    }
}

namespace Cognex.Designer.Devices.Internal
{
    public class DeviceAddress
    {
        public string DeviceCategory { get; set; }
        public string UID { get; set; }
        public string DisplayName { get; set; }
        public string DefaultDriverName { get; set; }
        public Dictionary<string, string> ExtendedParameters { get; } = new Dictionary<string, string>();
    }

    /// <summary>Finds devices of a category; the default connections are the ones the host makes at start.</summary>
    public abstract class DeviceScanner
    {
        protected abstract string GetCategory();
        protected abstract void InternalScan();
        public abstract DeviceAddress[] GetDefaultConnections();
        protected DeviceAddress CreateNewDeviceAddress() => new DeviceAddress();
    }

    /// <summary>The explorer node of a device.</summary>
    public class DeviceStatusMonitor
    {
        public DeviceStatusMonitor(Device device) { Device = device; }
        public Device Device { get; }
    }
}
