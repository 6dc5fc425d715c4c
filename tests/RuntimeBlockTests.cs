/*
 * Covers the runtime block that runs an exported runtime workspace. TrainedSubTask, shared with
 * the IDE tests, builds a sub task with a green and a blue tool, executes it once on a half-bright
 * image in Record mode, and trains every tool. The first test uploads that export, runs it, and
 * follows the copies kept under the project's RuntimeWorkspaces folder. A save removes the copy
 * that was replaced, and stopping drops an upload that was never saved. The second test shows that
 * a two-stream export is refused and that the block is left without a workspace.
 */
using System.IO;
using System.Linq;
using Cognex.Designer.Core.Internal.Serialization;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class RuntimeBlockTests
    {
        /// <summary>A sub task with a trained green and blue tool, exported as a runtime workspace file.</summary>
        internal static DeepLearningVisionProSubTask TrainedSubTask(TestHost host)
        {
            var subTask = host.AddSubTask();
            TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
            TestHost.AddBlock<DeepLearningVisionProBlueBlock>(subTask, "Locate");
            subTask.Mode = DeepLearningMode.Record;
            subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = TestHost.HalfBright();
            subTask.Execute();
            // Descendants covers tools chained below other tools as well as the top-level ones.
            foreach (var tool in subTask.TrainingStream.Tools.Descendants)
                tool.Train();
            return subTask;
        }

        [Fact]
        public void UploadedRuntimeWorkspaceRunsAndOldFilesGoOnSaveAndStop()
        {
            using (var host = new TestHost())
            {
                var subTask = TrainedSubTask(host);
                subTask.UpdateRuntimeWorkspace();
                var exported = subTask.RuntimeWorkspacePath;
                var block = host.App.AddBlock(new DeepLearningVisionProRuntimeBlock(), "Runtime");

                // A path with no file behind it throws the engine's InvalidArgumentException.
                Assert.Throws<ViDi2.InvalidArgumentException>(() => block.UploadRuntimeWorkspace(exported + ".missing"));
                // The returned name is the file stem of the copy placed under RuntimeWorkspaces,
                // while the display name stays that of the exported file.
                var first = block.UploadRuntimeWorkspace(exported);
                var firstFile = Path.Combine(host.App.ProjectSource.ProjectPath.LocalPath, "RuntimeWorkspaces", first + ".vrws");
                Assert.True(File.Exists(firstFile));
                Assert.Equal(Path.GetFileNameWithoutExtension(exported), block.WorkspaceDisplayName);

                var image = TestHost.HalfBright();
                block.Inputs["Image"].Value = image;
                block.Execute();
                Assert.Same(block.Sample, block.Outputs["Sample"].Value);
                var record = (ICogRecord)block.OverallResultsTag.GetValue();
                // The overall record holds one sub-record per tool in stream order, carries the
                // input image as its content, and each tool record has sub-records of its own.
                Assert.Equal(new[] { "Classify Record", "Locate Record" }, record.SubRecords.Select(r => r.RecordKey).ToArray());
                Assert.Same(image, record.Content);
                Assert.IsType<ViDi2.VisionPro.GreenToolRecord>(record.SubRecords[0]);
                Assert.IsType<ViDi2.VisionPro.BlueToolRecord>(record.SubRecords[1]);
                Assert.All(record.SubRecords, r => Assert.NotEqual(0, r.SubRecords.Count));

                host.App.Save();

                // A project loaded while the runtime device is disconnected keeps the block's workspace.
                host.Runtime.Disconnect();
                // Serialises the block and rebuilds it from that content while the device is
                // disconnected; the rebuilt block still names the first upload.
                var loaded = host.App.AddBlock((DeepLearningVisionProRuntimeBlock)ProjectContentFactories.CreateInstance(ProjectContentFactories.ToContent(block, null, true)), "Loaded");
                Assert.Equal(first, loaded.WorkspaceName);
                host.Runtime.Connect();

                var second = block.UploadRuntimeWorkspace(exported);
                var secondFile = Path.Combine(Path.GetDirectoryName(firstFile), second + ".vrws");
                host.App.Save();
                // After the second upload, the save deletes the replaced copy and keeps the
                // current one.
                Assert.False(File.Exists(firstFile));
                Assert.True(File.Exists(secondFile));

                var third = block.UploadRuntimeWorkspace(exported);
                // Stop drops the third, unsaved upload and leaves the saved second copy in place.
                host.App.Stop();
                Assert.True(File.Exists(secondFile));
                Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(firstFile), third + ".vrws")));
            }
        }

        [Fact]
        public void OnlySingleStreamWorkspacesAreTaken()
        {
            using (var host = new TestHost())
            {
                var subTask = TrainedSubTask(host);
                // The added empty stream makes the export hold two streams.
                subTask.AddEmptyStream();
                subTask.UpdateRuntimeWorkspace();
                var block = host.App.AddBlock(new DeepLearningVisionProRuntimeBlock(), "Runtime");
                var error = Assert.Throws<ViDi2.InvalidArgumentException>(() => block.UploadRuntimeWorkspace(subTask.RuntimeWorkspacePath));
                Assert.Equal(Cognex.Designer.DeepLearning.Properties.Resources.OnlyWorkspacesWithASingleStreamAreSupported, error.Message);
                // The refusal leaves the block with no workspace.
                Assert.Null(block.Workspace);
            }
        }
    }
}
