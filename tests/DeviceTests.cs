/*
 * Checks the deep-learning device classes under a test host started without devices. Without a
 * licence, each of the four device types refuses to be constructed. A training device raises one
 * Connected and one Disconnected event over a connect/disconnect cycle and drops its control when
 * it disconnects. Local device parameters are read from command-line arguments. The nested
 * CommandLineParameters subclass supplies those arguments in place of the process's own, and the
 * Parameters helper registers it with both the host and the locator before it starts a new
 * project, so code that looks the service up finds the test's instance.
 */
using System;
using System.Linq;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.ServiceLocator;
using Xunit;

namespace DeepLearning.Tests
{
    public class DeviceTests
    {
        /// <summary>
        /// Overrides GetCommandLineArgs so the parameter service parses a fixed array instead of
        /// the process's arguments; the project source handed to the base constructor comes from
        /// the current locator, which the surrounding TestHost has set up.
        /// </summary>
        private class CommandLineParameters : LocalDeviceParametersService
        {
            private readonly string[] _args;
            public CommandLineParameters(string[] args) : base(Locator.Current.GetInstance<Cognex.Designer.Core.Project.IProjectSource>(), null) { _args = args; }
            protected override string[] GetCommandLineArgs() => _args;
        }

        private static LocalDeviceParametersService Parameters(TestHost host, params string[] args)
        {
            // Puts a program name first, in the shape Environment.GetCommandLineArgs returns,
            // ahead of the test's own options.
            var parameters = new CommandLineParameters(new[] { "Designer.exe" }.Concat(args).ToArray());
            Host.Register.RegisterComponent(parameters, "Parameters", null);
            Locator.Current.Register<LocalDeviceParametersService>(parameters);
            // Runs only after both registrations, so anything resolving
            // LocalDeviceParametersService during project start gets this instance.
            parameters.StartNewProject();
            return parameters;
        }

        [Fact]
        public void DevicesRefuseToStartWithoutTheirLicence()
        {
            using (new TestHost(withDevices: false))
            {
                // With no licence present, each constructor throws AbortStartupException, so no
                // device object is ever handed back.
                Assert.Throws<AbortStartupException>(() => new RuntimeLocalDevice());
                Assert.Throws<AbortStartupException>(() => new TrainingLocalDevice());
                Assert.Throws<AbortStartupException>(() => new RuntimeRemoteDevice());
                Assert.Throws<AbortStartupException>(() => new TrainingRemoteDevice(new Cognex.Designer.Devices.Internal.DeviceService()));
            }
        }

        [Fact]
        public void TrainingDeviceConnectsReportsAndDisconnects()
        {
            using (var host = new TestHost(withDevices: false))
            {
                var device = host.App.AddDevice(new TestTrainingDevice(host.Folder), "Training");
                int connected = 0, disconnected = 0;
                device.Connected += (s, e) => connected++;
                device.Disconnected += (s, e) => disconnected++;

                device.Connect();
                Assert.True(device.IsConnected);
                Assert.Equal("OK", device.Status);
                Assert.NotNull(device.Control.DotNETWrapperVersion);
                var control = device.Control;

                device.Disconnect();
                Assert.False(device.IsConnected);
                Assert.Null(device.Control);
                // The control captured before the disconnect is no longer usable: a call on it
                // throws the engine's InvalidOperationException.
                Assert.Throws<ViDi2.InvalidOperationException>(() => control.Workspaces.Add("x"));
                // Exactly one event of each kind fired over the whole cycle.
                Assert.Equal(new[] { 1, 1 }, new[] { connected, disconnected });
            }
        }

        [Fact]
        public void LocalParametersAreReadFromTheCommandLine()
        {
            using (var host = new TestHost(withDevices: false))
            {
                var parameters = Parameters(host, "--gpu-devices", "0,2", "--debug-logging", "--workspaces-dir", host.Folder, "--local-training=false");
                Assert.Equal(new[] { 0, 2 }, parameters.GpuList);
                Assert.True(parameters.ActivateDebugLogs);
                Assert.Equal(host.Folder, parameters.WorkspacesPath.LocalPath);
                Assert.False(parameters.ConnectLocalTrainingDevice);

                // With local training switched off the training device needs no licence and connects no control.
                var device = new TrainingLocalDevice();
                device.Connect();
                Assert.False(device.IsConnected);
                Assert.Null(device.WrapperVersion);
            }
        }

        [Fact]
        public void GpuMemoryOverrideWithoutLicenceAbortsStart()
        {
            using (var host = new TestHost(withDevices: false))
            {
                // An optimized-GPU-memory override of 512 without its licence aborts start, and
                // the exception carries the resource message.
                var error = Assert.Throws<AbortStartupException>(() => Parameters(host, "--optimized-gpu-memory-override", "Enabled", "--optimized-gpu-memory", "512"));
                Assert.Equal(Cognex.Designer.DeepLearning.Properties.Resources.OptimizedGpuMemoryMissingLicense, error.Message);
            }
        }
    }
}
