/*
 * Tests the deep-learning controls layer against blocks in a TestHost sub-task. One test records
 * two uniform images and checks the status texts, image counts, tag count and supervision flag
 * that DefaultToolInfoService reports before and after training. The other checks that the viewer
 * factory's Red viewer shows the library's context menu minus three entries, one being Rename.
 */
using System.Linq;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Controls;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Viewer;
using Cognex.Designer.DeepLearning.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class ControlsTests
    {
        [Fact]
        public void ToolInfoComesFromTheToolAndItsDatabase()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                var analyze = TestHost.AddBlock<DeepLearningVisionProRedBlock>(subTask, "Analyze");
                // Record mode adds each executed image to the training database; two uniform
                // images, bright and dark, give two entries.
                subTask.Mode = DeepLearningMode.Record;
                foreach (byte gray in new byte[] { 250, 5 })
                {
                    subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = TestHost.Image(20, 20, (x, y) => gray);
                    subTask.Execute();
                }

                var info = new DefaultToolInfoService();
                var tool = classify.TrainingTool;
                Assert.Equal(info.NeedsTrainingText, info.GetTrainingStatusString(tool.Status));
                // With a null tool the count is a single figure, while after training a tool gives
                // three slash-separated figures.
                Assert.Equal("2", info.GetImageCountString(subTask.TrainingStream.Database, null));
                tool.Train();
                Assert.Equal("2/2/2", info.GetImageCountString(tool.Database, tool));
                Assert.Equal(info.TrainedText, info.GetTrainingStatusString(tool.Status));
                Assert.Equal(2, info.GetNumberOfDistinctTags((ViDi2.Training.IGreenTool)tool));
                Assert.False(info.GetIsInSupervisedMode((ViDi2.Training.IRedTool)analyze.TrainingTool));
            }
        }

        [Fact]
        public void ViewerContextMenuDropsRenameAndTheTwoEntriesAfterIt()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                var analyze = TestHost.AddBlock<DeepLearningVisionProRedBlock>(subTask, "Analyze");
                // The factory picks the viewer type from the database, here a Red one.
                var viewer = (RedToolViewerViewModel)new ViewerViewModelFactory().Create(analyze.TrainingTool.Database);
                var full = new ViDi2.Training.UI.ViewModels.RedToolViewerViewModel((ViDi2.Training.IRedDatabase)analyze.TrainingTool.Database).ContextMenuViewModel;
                var trimmed = viewer.ContextMenuViewModel;
                Assert.Equal(full.Count - 3, trimmed.Count);
                Assert.DoesNotContain(trimmed, item => item.Command == viewer.Rename);
                // Reading the menu again keeps its length, so entries are not dropped anew on each
                // access.
                Assert.Equal(trimmed.Count, viewer.ContextMenuViewModel.Count);
            }
        }
    }
}
