// The start: does the host's part for the plug-in (its services, loading and initializing the plug-in, creating the
// deep-learning service and the components the host creates) and prints what each step gave.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.IDE.Internal.Actions;
using Cognex.Designer.DeepLearning.IDE.VisionPro.Internal.Document;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.Sequences.IDE.Internal.Controls;
using Cognex.Designer.VisionPro;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.ServiceLocator;

namespace Start
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // A fixed folder under the user's temp path, so every run reuses the same project
            // folder; CreateDirectory does nothing when the folder already exists.
            var projectFolder = Path.Combine(Path.GetTempPath(), "deep-learning-start");
            Directory.CreateDirectory(projectFolder);
            var host = new HostApplication(projectFolder);
            Console.WriteLine("Host services ready, project folder " + host.ProjectSource.ProjectPath.LocalPath);

            // One deployment object serves both interfaces, so a lookup of either gets the same
            // instance; both are registered before the plug-ins load, so they are in the locator
            // while plug-in initialization runs.
            var deployment = new DeploymentService(projectFolder);
            Locator.Current.Register<IDeploymentService>(deployment);
            Locator.Current.Register<IDeploymentStatus>(deployment);

            // This is not wrapped in Step, so an exception while loading or initializing the
            // plug-in ends the program instead of being printed as refused.
            foreach (var line in host.LoadPlugins(typeof(DeepLearningService).Assembly, typeof(DeepLearningVisionProSubTask).Assembly))
                Console.WriteLine("Initialization " + line);

            // The IDE: its services, then the parts of its own assemblies and of the plug-in's IDE assemblies.
            var ide = new IdeApplication();
            // Entries 2 and 3 are the workspace-actions and record-document assemblies, which the
            // later initialization step loads as plug-ins; reordering this array changes which
            // assemblies that step loads.
            var ideParts = new[] { typeof(DocumentEditor).Assembly, typeof(SequenceEditor).Assembly, typeof(TrainingWorkspaceActions).Assembly, typeof(DeepLearningRecordDocumentProvider).Assembly };
            // Composition gets the plug-in's two assemblies first, followed by all four IDE
            // assemblies.
            foreach (var line in ide.Compose(new[] { typeof(DeepLearningService).Assembly, typeof(DeepLearningVisionProSubTask).Assembly }.Concat(ideParts).ToArray()))
                Console.WriteLine("IDE composition: " + line);
            Step("Initialization of the IDE parts", () => string.Join(", ", host.LoadPlugins(ideParts[2], ideParts[3])));

            Step("LocalDeviceParametersService", () =>
            {
                var parameters = host.CreateService<LocalDeviceParametersService>();
                // StartNewProject runs before the GPU mode, the GPU text and the workspaces path
                // are read, so the printed values are the ones it leaves.
                parameters.StartNewProject();
                return "GPU mode " + parameters.GpuMode + ", GPUs '" + parameters.GpuDisplayString + "', workspaces " + parameters.WorkspacesPath.LocalPath;
            });
            Step("DeepLearningService", () => "registered as " + host.CreateService<DeepLearningService>().Handle.Name);
            Step("RuntimeLocalDevice", () => host.AddDevice(HostApplication.Create<RuntimeLocalDevice>(), "LocalRuntime").Handle.Name);
            Step("TrainingLocalDevice", () => host.AddDevice(HostApplication.Create<TrainingLocalDevice>(), "LocalTraining").Handle.Name);
            Step("DeepLearningVisionProSubTask", () =>
            {
                // The sub task is added under the name DeepLearning, which is the name the
                // context-menu step looks up in the register.
                var subTask = host.AddSubTask(HostApplication.Create<DeepLearningVisionProSubTask>(), "DeepLearning");
                return subTask.Handle.Name + ", mode " + subTask.Mode + ", training device " + (subTask.TrainingDevice?.Handle.Name ?? "none") + ", workspace " + (subTask.TrainingWorkspace != null ? "open" : "none");
            });
            // Each menu entry pairs a key with an enabled flag, and disabled entries get a suffix:
            // an entry Foo whose flag is false prints as "Foo (disabled)".
            Step("IDE context menu of the sub task", () => string.Join(", ", ide.ContextMenu(Host.Register.GetComponent("DeepLearning")).Select(e => e.Key + (e.Value ? "" : " (disabled)"))));
            // Shutdown returning false is reported as cancelled rather than as a failure.
            Step("IDE shutdown", () => ide.Shutdown() ? "done" : "cancelled");
            // Returns 0 even when steps were refused, because Step catches their exceptions.
            return 0;
        }

        /// <summary>
        /// Runs one step and prints its result; any exception is printed as a refusal, and Main
        /// goes on with the next step.
        /// </summary>
        private static void Step(string name, Func<string> step)
        {
            try
            {
                Console.WriteLine(name + ": " + step());
            }
            catch (Exception e)
            {
                // Reflection wraps an exception thrown by an invoked member in
                // TargetInvocationException, so the inner exception is shown instead; any other
                // exception, or one with no inner exception, is shown as it is.
                var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Console.WriteLine(name + ": refused (" + inner.GetType().Name + ": " + inner.Message + ")");
            }
        }
    }
}
