/*
 * Feeds a pose and a mask from an ordinary block into a green block's pose and mask pins, runs the
 * sub task, and checks where the resulting view lands and which tags it fills. PartFinder is a
 * minimal configurable block with just those two output pins. The test sets its pose to a pure
 * translation and its mask to a 40 by 30 image filled with 255.
 */
using System.Linq;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Sequences;
using Cognex.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class PoseAndViewTagTests
    {
        private class PartFinder : ConfigurableBlock
        {
            public PartFinder()
            {
                Pose = CreateOutputPin<CogTransform2DLinear>("Pose");
                Mask = CreateOutputPin<ICogImage>("Mask");
            }

            public GenericPin<CogTransform2DLinear> Pose { get; }
            public GenericPin<ICogImage> Mask { get; }
        }

        [Fact]
        public void LinkedPoseAndMaskPlaceTheViewsAndFillTheViewTags()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                classify.ShowPosePin = true;
                classify.ShouldDoAffineTransform = true;
                var finder = new PartFinder { Name = "Finder" };
                subTask.AddChild(finder);
                finder.Pose.Value = new CogTransform2DLinear();
                // Elements 1, 0, 0, 1 keep rotation and scale at identity, and the translation
                // moves points by 12 in x and 9 in y.
                finder.Pose.Value.SetMatrixElementsTranslation(1, 0, 0, 1, 12, 9);
                finder.Mask.Value = TestHost.Image(40, 30, (x, y) => 255);

                // The links join a single pose and image to the array pins: the host converts them.
                Assert.True(subTask.AddLink(finder, "Pose", classify, DeepLearningBlockBase.PosesPinName, false));
                Assert.True(subTask.AddLink(finder, "Mask", classify, DeepLearningBlockBase.MasksPinName, false));
                // Linking a pose switches the block into using poses.
                Assert.True(classify.UsingPoses);
                subTask.Inputs[DeepLearningSubTaskBase.ImagePinName].Value = TestHost.HalfBright();
                subTask.Execute();

                Assert.Equal(ProcessingResult.Success, classify.Status.Result);
                var view = ((ViDi2.IGreenMarking)subTask.Sample.Markings["Classify"]).Views.Single();
                // The engine's view sits at the pose's translation (12, 9).
                Assert.Equal(new[] { 12.0, 9.0 }, new[] { view.Pose.OffsetX, view.Pose.OffsetY });
                ((CogTransform2DLinear)classify.Outputs["View00Pose"].Value).MapPoint(0, 0, out var x, out var y);
                Assert.Equal(new[] { 12.0, 9.0 }, new[] { x, y });

                // The view's tags: pan from the image centre (20, 15) to the view centre, and the view's record.
                var tags = Host.Tags.Tags.Where(t => t.Handle.Name.StartsWith(classify.Handle.Name + ".View0.")).ToDictionary(t => t.Handle.Name.Substring(classify.Handle.Name.Length + 7), t => t.GetValue());
                // Pans are compared to six decimal places.
                Assert.Equal(8.0, (double)tags["PanX"], 6);
                Assert.Equal(6.0, (double)tags["PanY"], 6);
                // The record key joins the block name and the view name.
                Assert.Equal("Classify - View0", ((ICogRecord)tags["Record"]).RecordKey);
            }
        }
    }
}
