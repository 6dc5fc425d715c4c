/*
 * Checks stream handling and GPU selection on a deep-learning sub task. Each stream keeps its own
 * blocks, so switching streams swaps ChildDeepLearningBlocks and brings back the property values
 * and links of that stream's blocks. Clone, rename and remove act on the current stream. A
 * malformed GPU string is rejected without changing the list. The list is handed to the engine
 * when a block runs, which refuses a GPU the machine lacks.
 */
using System;
using System.Linq;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Sequences;
using Xunit;

namespace DeepLearning.Tests
{
    public class StreamTests
    {
        [Fact]
        public void EachStreamKeepsItsOwnBlocks()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                var first = subTask.StreamName;
                TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify").MaxViews = 2;

                // An unknown stream name throws, and the current stream stays selected.
                Assert.Throws<ViDi2.InvalidArgumentException>(() => subTask.StreamName = "Nowhere");
                Assert.Equal(first, subTask.StreamName);

                // AddEmptyStream also makes the new stream current, and that stream starts with no
                // blocks.
                subTask.AddEmptyStream();
                var second = subTask.StreamName;
                Assert.NotEqual(first, second);
                Assert.Empty(subTask.ChildDeepLearningBlocks);
                TestHost.AddBlock<DeepLearningVisionProBlueBlock>(subTask, "Locate");

                subTask.StreamName = first;
                var classify = subTask.ChildDeepLearningBlocks.Single();
                Assert.Equal(new[] { "Classify", "2" }, new[] { classify.Name, classify.MaxViews.ToString() });
                // A link into Classify is restored along with the block.
                Assert.Contains(subTask.ChildComponents.OfType<Cognex.Designer.Sequences.Internal.SequenceLink>(), l => l.Destination == classify);

                // Cloning adds a third stream and selects it; its Classify block comes with a
                // training tool.
                subTask.CloneStream();
                Assert.Equal(3, subTask.AvailableStreams.Length);
                Assert.Equal("Classify", subTask.ChildDeepLearningBlocks.Single().Name);
                Assert.NotNull(subTask.ChildDeepLearningBlocks.Single().TrainingTool);

                // An empty name throws ArgumentException.
                Assert.Throws<ArgumentException>(() => subTask.RenameStream(""));
                subTask.RenameStream("Renamed");
                Assert.Contains("Renamed", subTask.AvailableStreams);

                // RemoveStream removes the current stream, here the renamed clone.
                subTask.RemoveStream();
                Assert.DoesNotContain("Renamed", subTask.AvailableStreams);
                subTask.StreamName = second;
                Assert.Equal("Locate", subTask.ChildDeepLearningBlocks.Single().Name);
            }
        }

        [Fact]
        public void GpuSelectionReachesProcessing()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                // "0,1" parses to the list [0, 1], and the stored property value matches the
                // string.
                subTask.SelectedGPU = "0,1";
                Assert.Equal(new[] { 0, 1 }, subTask.SelectedGPUList);
                Assert.Equal(subTask.SelectedGPU, subTask.GetProperty(nameof(subTask.SelectedGPU)).Value);

                // A non-numeric entry throws, and both the list and the property keep their
                // earlier values.
                Assert.ThrowsAny<Exception>(() => subTask.SelectedGPU = "two");
                Assert.Equal(new[] { 0, 1 }, subTask.SelectedGPUList);
                Assert.Equal(subTask.SelectedGPU, subTask.GetProperty(nameof(subTask.SelectedGPU)).Value);

                // This machine has no GPU 0: the engine refuses the list the block hands on.
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = TestHost.HalfBright();
                subTask.Execute();
                Assert.Equal(ProcessingResult.Error, classify.Status.Result);
                // With an empty GPU list the same run succeeds.
                subTask.SelectedGPUList = new int[0];
                subTask.Execute();
                Assert.Equal(ProcessingResult.Success, classify.Status.Result);
            }
        }
    }
}
