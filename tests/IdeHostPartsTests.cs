/*
 * Checks the IDE pieces the deep-learning plug-in contributes: the sub-task editor handler, error
 * search, tooltip providers and the device scanner. The first test starts without devices. Asking
 * for a sub task's editor opens no document until a training device is added and connected. After
 * that, sub tasks bind to the device, editors open, and shutdown closes their workspaces. The
 * nested classes serve as a local training device, a remote device, and a scanner whose
 * runtime-device check the test switches on and off.
 */
using System.IO;
using System.Linq;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.BS.Internal.Devices;
using Cognex.Designer.DeepLearning.IDE.Internal;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.IDE.Explorer.Internal;
using Cognex.ServiceLocator;
using Xunit;

namespace DeepLearning.Tests
{
    public class IdeHostPartsTests
    {
        [Fact]
        public void EditorHandlerFollowsDevicesDocumentsAndShutdown()
        {
            using (var ide = new IdeSession(withDevices: false))
            {
                Assert.NotNull(Locator.Current.GetInstanceOrDefault<DeepLearningSubTaskEditorHandler>());
                var subTask = ide.Host.AddSubTask();
                ide.Ide.Documents.GetEditor(subTask);
                // With no training device yet, asking for the editor opens no document.
                Assert.Empty(ide.Ide.Documents.Documents);

                var device = ide.Host.App.AddDevice(new LocalTraining(Path.Combine(ide.Host.Folder, "Workspaces")), "Later");
                device.Connect();
                // Connecting the new device makes it the training device of the sub task that
                // already existed.
                Assert.Same(device, subTask.TrainingDevice);
                var second = ide.Host.AddSubTask("Second");
                ide.Ide.Documents.GetEditor(second);
                Assert.Same(second, ide.Ide.Documents.CurrentDocument.Subject);

                var workspace = second.TrainingWorkspace;
                Assert.True(ide.Ide.Shutdown());
                // Shutdown reports success and closes the sub task's training workspace.
                Assert.False(workspace.IsOpen);
            }
        }

        [Fact]
        public void ErrorSearchTooltipsAndScannerDescribeTheTools()
        {
            using (var ide = new IdeSession())
            {
                var trained = RuntimeBlockTests.TrainedSubTask(ide.Host);
                var untrained = TestHost.AddBlock<DeepLearningVisionProRedBlock>(trained, "Analyze");
                // A block added after training has no trained tool, so error search returns one
                // entry with its source, message and the block's handle name; the trained block
                // and the sub task return none.
                var error = ide.Ide.ErrorSearch(untrained).Single();
                Assert.Equal(new[] { "Deep Learning", "The deep learning block has not been trained", untrained.Handle.Name },
                    new[] { error.Source, error.Message, error.ComponentName });
                Assert.Empty(ide.Ide.ErrorSearch(trained.GetBlockByName("Classify")).Concat(ide.Ide.ErrorSearch(trained)));

                // A provider for the interface serves each exported device type.
                Assert.True(ide.Ide.Container.TryGetExport<ITooltipProvider<RuntimeLocalDevice>>(out _));
                Assert.True(ide.Ide.Container.TryGetExport<ITooltipProvider<TrainingRemoteDevice>>(out var remote));
                // The tooltip gives Name, Type, Server Address and Status on separate lines; the
                // empty LibraryVersion does not appear.
                var node = new RemoteNode { Name = "Trainer", ServerAddress = "localhost:8080", LibraryVersion = "", Status = "OK" };
                Assert.Equal(new[] { "Name: Trainer", "Type: RemoteNode", "Server Address: localhost:8080", "Status: OK" },
                    remote.GetTooltip((object)node).Split(new[] { System.Environment.NewLine }, System.StringSplitOptions.None));

                var scanner = new RuntimeScanner();
                // While CanCreateRuntimeDevice is false the scanner offers no connection; once it
                // is true it offers exactly one local-runtime address.
                Assert.Empty(scanner.GetDefaultConnections());
                scanner.Can = true;
                var address = scanner.GetDefaultConnections().Single();
                Assert.Equal(new[] { "Local Runtime", "RuntimeDevice", "LocalRuntime", "Default", "LocalRuntime" },
                    new[] { address.DeviceCategory, address.UID, address.DisplayName, address.DefaultDriverName, address.ExtendedParameters["Name"] });
            }
        }

        private class LocalTraining : TestTrainingDevice, ILocalDevice
        {
            public LocalTraining(string workspaces) : base(workspaces) { }
            /// <summary>
            /// Returns null, so this device has no parameter service.
            /// </summary>
            public LocalDeviceParametersService Parameters => null;
            public string LibraryVersion { get; set; }
            public string WrapperVersion { get; set; }
        }

        private class RemoteNode : IRemoteDevice
        {
            public string ServerAddress { get; set; }
            public string LibraryVersion { get; set; }
            public string Status { get; set; }
            public string WrapperVersion { get; set; }
            public string Name { get; set; }
        }

        private class RuntimeScanner : DeepLearningDeviceScanner
        {
            public bool Can;
            public override bool CanCreateRuntimeDevice() => Can;
        }
    }
}
