/*
 * Tests the deep learning VisionPro sub task against a TestHost session: removing it and restoring
 * it from saved content, the rules for changing its mode, and recording an image together with its
 * calibration. Each test opens its own TestHost in a using block, so the temporary project folder
 * is deleted afterwards. The tests drive the sub task by setting its image input pin and calling
 * Execute. They then check the training stream's database, its tools and the stored calibrations.
 */
using System;
using System.Linq;
using Cognex.Designer.Core.Internal.Serialization;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class SubTaskTests
    {
        [Fact]
        public void RegisteringCreatesTheWorkspaceAndRemovingMarksItForDeletion()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                Assert.Same(host.Training, subTask.TrainingDevice);
                Assert.Same(host.Runtime, subTask.RuntimeDevice);
                Assert.True(subTask.TrainingWorkspace.IsOpen);
                Assert.Equal(new[] { DeepLearningSubTaskBase.DefaultStreamName }, subTask.AvailableStreams);
                Assert.Contains(subTask, host.Service.DlSubTasks);
                // The name is captured before removal, because removal renames the workspace by
                // adding the deleting prefix, as checked below.
                var workspaceName = subTask.WorkspaceName;
                // The block gives the restored sub task and the reloaded workspace a tool named
                // "Classify" that the later assertions look for.
                TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                // A second runtime device is selected so the restore check can tell a saved device
                // name from the default one.
                var otherRuntime = host.App.AddDevice(new TestRuntimeDevice(), "OtherRuntime");
                subTask.RuntimeDeviceName = otherRuntime.Handle.Name;
                subTask.Mode = DeepLearningMode.Record;
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = TestHost.HalfBright();
                // Executing in Record mode with an image puts one image into the training
                // database; the reloaded stream later asserts exactly one.
                subTask.Execute();
                host.App.Save();
                // The content is serialized before removal, and this is what the restore below
                // deserializes.
                var saved = ObjectSerialization.Serialize(ProjectContentFactories.ToContent(subTask, null, true));

                host.App.RemoveSubTask(subTask);
                // Removal renames the workspace rather than deleting it: it stays in the training
                // control's workspace list under the prefixed name.
                Assert.Equal(DeepLearningSubTaskBase.DeletingPrefix + workspaceName, subTask.WorkspaceName);
                Assert.Contains(subTask.WorkspaceName, host.Training.Control.Workspaces.Names);
                Assert.DoesNotContain(subTask, host.Service.DlSubTasks);

                // Undoing the removal brings the sub task back from its saved content, with its workspace and tools.
                var restored = host.App.AddSubTask((DeepLearningVisionProSubTask)ProjectContentFactories.CreateInstance(ObjectSerialization.Deserialize<Cognex.Designer.Core.ProjectContent>(saved)), "Task");
                // The restored sub task gets the name without the deleting prefix.
                Assert.Equal(workspaceName, restored.WorkspaceName);
                Assert.Same(otherRuntime, restored.RuntimeDevice);
                // The device pickers show the saved devices.
                Assert.Equal(new object[] { host.Training.Handle.Name, otherRuntime.Handle.Name }, new[] { restored.GetProperty("TrainingDeviceName").Value, restored.GetProperty("RuntimeDeviceName").Value });
                Assert.Equal(new[] { "Classify" }, restored.TrainingStream.Tools.Descendants.Select(t => t.Name));

                // Saving the project leaves the workspace, its image and its tool for a new control on the same folder.
                host.App.Save();
                host.Training.Disconnect();
                host.Training.Connect();
                // The workspace is looked up by its original name and must be opened before its
                // streams are read.
                var reloaded = host.Training.Control.Workspaces[workspaceName];
                reloaded.Open();
                // The cast to the training stream interface exposes the Tools and Database used by
                // the assertions.
                var stream = (ViDi2.Training.IStream)reloaded.Streams[DeepLearningSubTaskBase.DefaultStreamName];
                Assert.Equal(new[] { "Classify" }, stream.Tools.Descendants.Select(t => t.Name));
                Assert.Single(stream.Database.List());
            }
        }

        [Fact]
        public void ModeRules()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                // The Mode setter rejects Tweaking, while assigning InternalMode directly accepts
                // it a few lines below.
                Assert.Throws<ArgumentException>(() => subTask.Mode = DeepLearningMode.Tweaking);
                subTask.SetMode(DeepLearningMode.Record);
                Assert.Equal(DeepLearningMode.Record, subTask.InternalMode);

                subTask.InternalMode = DeepLearningMode.Tweaking;
                // While in Tweaking, the Mode property is read-only and setting it throws the
                // System InvalidOperationException.
                Assert.True(((SimpleProperty<DeepLearningMode>)subTask.GetProperty("Mode")).ReadOnly);
                Assert.Throws<InvalidOperationException>(() => subTask.Mode = DeepLearningMode.Run);
            }
            // With no devices and a deployed project, both mode setters throw the ViDi2
            // InvalidOperationException, which is a different type from the System one, and the
            // mode stays Run.
            using (var host = new TestHost(withDevices: false, deployed: true))
            {
                var subTask = host.AddSubTask();
                Assert.Throws<ViDi2.InvalidOperationException>(() => subTask.Mode = DeepLearningMode.Record);
                Assert.Throws<ViDi2.InvalidOperationException>(() => subTask.InternalMode = DeepLearningMode.Tweaking);
                Assert.Equal(DeepLearningMode.Run, subTask.GetMode());
            }
        }

        [Fact]
        public void RecordStoresTheImageWithItsCalibration()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                subTask.Mode = DeepLearningMode.Record;
                // Executing in Record mode before any image is set on the input throws.
                Assert.Throws<InvalidOperationException>(() => subTask.Execute());

                var image = TestHost.HalfBright();
                var calibration = new CogTransform2DLinear();
                // Scale 2 on both axes plus translation (5, 7): the point (1, 1) maps to (2·1+5,
                // 2·1+7) = (7, 9), the value every check below expects.
                calibration.SetMatrixElementsTranslation(2, 0, 0, 2, 5, 7);
                // "Plate" is added under the root space "@", replacing any space of that name, and
                // selected so the image reports it as its current space.
                image.CoordinateSpaceTree.AddSpace("@", "Plate", calibration, true, CogAddSpaceConstants.ReplaceDuplicate);
                image.SelectedSpaceName = "Plate";
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = image;
                subTask.Execute();

                Assert.Equal(new[] { subTask.AddedFilename }, subTask.TrainingStream.Database.List().Select(v => v.Filename));
                // Calibrations are grouped per stream, matched here by the stream Uuid, and looked
                // up by the recorded filename.
                var stored = subTask.Calibrations.Single(c => c.StreamGuid == subTask.TrainingStream.Uuid).GetCalibrationOrDefault(subTask.AddedFilename);
                stored.CalibrationTransform.MapPoint(1, 1, out var x, out var y);
                Assert.Equal(new[] { 7.0, 9.0 }, new[] { x, y });

                // The calibrations are saved with the sub task and read back.
                var copy = (DeepLearningVisionProSubTask)ProjectContentFactories.CreateInstance(ObjectSerialization.Deserialize<Cognex.Designer.Core.ProjectContent>(
                    ObjectSerialization.Serialize(ProjectContentFactories.ToContent(subTask, null, true))));
                // After the round trip through serialization, the copy holds a single calibration
                // entry.
                copy.Calibrations.Single().GetCalibrationOrDefault(subTask.AddedFilename).CalibrationTransform.MapPoint(1, 1, out x, out y);
                Assert.Equal(new[] { 7.0, 9.0 }, new[] { x, y });

                // The database image comes back as the input with its calibrated space.
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = null;
                subTask.ChangeInputImageFromDatabase(subTask.AddedFilename);
                var back = (ICogImage)subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value;
                // Mapping from the root "@" to the selected space "." gives (7, 9) again, so the
                // image came back with its calibrated space selected.
                back.GetTransform("@", ".").MapPoint(1, 1, out x, out y);
                Assert.Equal(new[] { 7.0, 9.0 }, new[] { x, y });
            }
        }
    }
}
