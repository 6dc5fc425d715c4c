/*
 * Drives deep-learning blocks hosted in a TestHost sub-task. One test runs a calibrated image
 * through Classify and Read blocks and checks that the raw sample markings, the block output pins
 * and the overall result record agree. The other checks that each block owns a tool of the
 * matching type, that parameters flow both ways between block and tool, and that linking, renaming
 * and removing blocks reshape the tool tree.
 */
using System.Linq;
using Cognex.Designer.Core.Internal.Serialization;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class BlockTests
    {
        [Fact]
        public void RunMakesASampleAndEachBlockSetsItsResults()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                var read = TestHost.AddBlock<DeepLearningVisionProBlueReadBlock>(subTask, "Read");
                // Turns on the View00Strings output pin that the Read assertion below reads.
                read.ShowStringsPin = true;

                // The image's selected space is calibrated: 2 units a pixel, shifted by (5, 7).
                var image = TestHost.Image(40, 30, (x, y) => (byte)(x % 8 < 3 ? 250 : 20));
                var calibration = new CogTransform2DLinear();
                // Pixel = 0.5 * root - (2.5, 3.5), so root = 2 * pixel + (5, 7): pixel (10, 0)
                // lies at root (25, 7).
                calibration.SetMatrixElementsTranslation(0.5, 0, 0, 0.5, -2.5, -3.5);
                image.PixelFromRootTransform = calibration;
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = image;
                subTask.Mode = DeepLearningMode.Run;
                subTask.Execute();

                Assert.NotNull(subTask.Sample);
                var raw = (ViDi2.IGreenMarking)subTask.Sample.Markings["Classify"];
                var marking = (ViDi2.IGreenMarking)classify.Outputs[DeepLearningBlockBase.MarkingOutputPinName].Value;
                Assert.Equal(raw.Views[0].BestTag.Name, marking.Views[0].BestTag.Name);
                // The block converts the raw pixel OffsetX to root units, root = 2 * pixel + 5,
                // compared to six decimals.
                Assert.Equal(raw.Views[0].Pose.OffsetX * 2 + 5, marking.Views[0].Pose.OffsetX, 6);
                Assert.Equal(raw.Views[0].BestTag.Name, classify.Outputs["View00BestTag"].Value);

                var readMarking = (ViDi2.IBlueMarking)subTask.Sample.Markings["Read"];
                Assert.Equal(readMarking.Views[0].Matches.Select(m => m.FeatureString), (string[])read.Outputs["View00Strings"].Value);

                // The overall record holds the image and one record per block.
                var record = (ICogRecord)subTask.OverallResultsTag.GetValue();
                Assert.Same(image, record.Content);
                Assert.Equal(2, record.SubRecords.Count);
                // The first sub-record is the same object that Classify, the first block added,
                // exposes through its own ResultsTag.
                Assert.Same(classify.ResultsTag.GetValue(), record.SubRecords[0]);
            }
        }

        [Fact]
        public void BlocksOwnTheirToolsAndParameters()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                var analyze = TestHost.AddBlock<DeepLearningVisionProRedBlock>(subTask, "Analyze");
                var locate = TestHost.AddBlock<DeepLearningVisionProBlueBlock>(subTask, "Locate");
                var read = TestHost.AddBlock<DeepLearningVisionProBlueReadBlock>(subTask, "Read");
                // Each block kind creates a training tool of its own type, found by the block's
                // name anywhere in the tool tree.
                Assert.Equal(new[] { ViDi2.ToolType.GreenLocalize, ViDi2.ToolType.RedCheck, ViDi2.ToolType.Blue, ViDi2.ToolType.BlueRead },
                    new[] { "Classify", "Analyze", "Locate", "Read" }.Select(n => subTask.TrainingStream.Tools.Descendants.Single(t => t.Name == n).Type).ToArray());
                // CreateBlock maps each block's ToolType back to that block's class.
                foreach (var block in subTask.ChildDeepLearningBlocks)
                    Assert.IsType(block.GetType(), subTask.CreateBlock(block.ToolType));

                classify.Threshold = 0.25;
                analyze.SamplingIterations = 3;
                locate.Precision = 0.7;
                read.Threshold = 0.4;
                Assert.Equal(0.25, ((ViDi2.IGreenToolParameters)classify.Tool.Parameters).Threshold);
                Assert.Equal(3, ((ViDi2.IRedToolParameters)analyze.Tool.Parameters).SamplingIterations);
                Assert.Equal(0.7, ((ViDi2.IBlueToolParameters)locate.Tool.Parameters).Precision);
                ((ViDi2.IBlueToolParameters)read.Tool.Parameters).Threshold = 0.6;
                Assert.Equal(0.6, read.Threshold);

                // Parameters loaded while a block has no tool reach the tool it gets when added.
                var loaded = (DeepLearningVisionProRedBlock)ProjectContentFactories.CreateInstance(ProjectContentFactories.ToContent(new DeepLearningVisionProRedBlock { Name = "Loaded", SamplingIterations = 3 }, null, true));
                subTask.AddChild(loaded);
                Assert.Equal(3, ((ViDi2.IRedToolParameters)loaded.Tool.Parameters).SamplingIterations);

                classify.ShowScorePin = true;
                classify.MaxViews = 3;
                // With ShowScorePin on, MaxViews 3 yields one score pin per view, named with a
                // two-digit view index.
                Assert.Equal(new[] { "View00Score", "View01Score", "View02Score" }, classify.Outputs.Select(p => p.Key).Where(k => k.EndsWith("Score")));

                // A marking input makes the block's tool a child of the linked block's tool.
                analyze.ShowMarkingInput = true;
                Assert.True(subTask.AddLink(classify, DeepLearningBlockBase.MarkingOutputPinName, analyze, DeepLearningBlockBase.MarkingInputPinName, false));
                // AddLink returns true once the marking input is shown, and the link reparents
                // Analyze's training tool under Classify's.
                Assert.Same(classify.TrainingTool, analyze.TrainingTool.Parent);

                // Renaming the block renames its training tool as well.
                locate.Name = "Find";
                Assert.Equal("Find", locate.TrainingTool.Name);
                subTask.RemoveChild(classify);
                // Removing Classify drops its tool, while Analyze's tool, which was its child, is
                // still listed.
                Assert.Equal(new[] { "Analyze", "Find", "Loaded", "Read" }, subTask.TrainingStream.Tools.Select(t => t.Name).OrderBy(n => n));
            }
        }
    }
}
