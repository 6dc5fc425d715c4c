/*
 * Builds an isolated host session for each test. It creates a unique temporary folder with a
 * HostApplication project inside it and registers a deployment service in the shared
 * Locator.Current. It then loads the plug-in assemblies and creates the services the tests use.
 * Training and runtime devices are optional; when added, they are connected, and training
 * workspaces are stored under the same folder, so Dispose removes them with the project. Test
 * parallelization is disabled for the whole assembly, because each host registers its services in
 * the same global locator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.VisionPro;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.ServiceLocator;
using Cognex.VisionPro;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DeepLearning.Tests
{
    /// <summary>
    /// A host session on a new project folder with the plug-in loaded and its services created as the host does.
    /// The devices are the tests' own: they create the engine's controls themselves, as passing the licence check would.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        /// <summary>
        /// With withDevices false, Training and Runtime stay null; deployed is passed straight to
        /// the DeploymentService.
        /// </summary>
        public TestHost(bool withDevices = true, bool deployed = false)
        {
            // The "N" format gives 32 hex digits without hyphens, so each host gets its own
            // folder.
            Folder = Path.Combine(Path.GetTempPath(), "dl-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            App = new HostApplication(Path.Combine(Folder, "Project"));
            Deployment = new DeploymentService(App.ProjectSource.ProjectPath.LocalPath, deployed);
            // The same DeploymentService instance is registered under both interfaces.
            Locator.Current.Register<IDeploymentService>(Deployment);
            Locator.Current.Register<IDeploymentStatus>(Deployment);
            App.LoadPlugins(typeof(DeepLearningService).Assembly, typeof(DeepLearningVisionProSubTask).Assembly);
            Parameters = App.CreateService<LocalDeviceParametersService>();
            Service = App.CreateService<DeepLearningService>();
            if (withDevices)
            {
                // Workspaces live under Folder, so Dispose deletes them together with the project.
                Training = App.AddDevice(new TestTrainingDevice(Path.Combine(Folder, "Workspaces")), "LocalTraining");
                Runtime = App.AddDevice(new TestRuntimeDevice(), "LocalRuntime");
                Training.Connect();
                Runtime.Connect();
            }
        }

        public string Folder { get; }
        public HostApplication App { get; }
        public DeploymentService Deployment { get; }
        public LocalDeviceParametersService Parameters { get; }
        public DeepLearningService Service { get; }
        public TestTrainingDevice Training { get; }
        public TestRuntimeDevice Runtime { get; }

        /// <summary>
        /// Every call uses the name "Task" unless another is given.
        /// </summary>
        public DeepLearningVisionProSubTask AddSubTask(string name = "Task") =>
            App.AddSubTask(HostApplication.Create<DeepLearningVisionProSubTask>(), name);

        public static T AddBlock<T>(DeepLearningSubTaskBase subTask, string name) where T : DeepLearningBlockBase, new()
        {
            // The name set here is the tool name that tests look for in the training stream.
            var block = new T { Name = name };
            subTask.AddChild(block);
            return block;
        }

        /// <summary>A gray image whose pixels come from the given rule.</summary>
        public static CogImage8Grey Image(int width, int height, Func<int, int, byte> pixel)
        {
            var image = new CogImage8Grey(width, height);
            // The rule is called once per pixel, row by row, so a 40×30 image makes 1200 calls.
            for (var y = 0; y < height; y++)
                for (var x = 0; x < width; x++)
                    image.SetPixel(x, y, pixel(x, y));
            return image;
        }

        /// <summary>Dark left half, bright right half.</summary>
        public static CogImage8Grey HalfBright() => Image(40, 30, (x, y) => (byte)(x < 20 ? 10 : 240));

        public void Dispose()
        {
            // Only IOException is ignored, so a file still in use leaves the folder behind without
            // failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    public class TestTrainingDevice : TrainingDevice
    {
        private readonly string _workspaces;

        public TestTrainingDevice(string workspaces) { _workspaces = workspaces; }

        protected override void InternalConnect()
        {
            // A control is created only when none is set, and it is assigned before
            // base.InternalConnect runs, so the base connect uses this local control.
            if (control == null)
                control = new ViDi2.Training.Local.Control(new ViDi2.Training.Local.LibraryAccess(new ViDi2.Training.Local.WorkspaceDirectory { Path = _workspaces }), ViDi2.GpuMode.Optimal, new List<int>(), false);
            base.InternalConnect();
        }
    }

    public class TestRuntimeDevice : RuntimeDevice
    {
        protected override void InternalConnect()
        {
            // This follows the same pattern as the training device, using a local runtime library
            // with static CUDA loading.
            if (control == null)
                control = new ViDi2.Runtime.Local.Control(new ViDi2.Runtime.Local.LibraryAccess(), ViDi2.GpuMode.Optimal, null, false, ViDi2.CudaLoadMode.Static);
            base.InternalConnect();
        }
    }
}
