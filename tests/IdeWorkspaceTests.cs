/*
 * Exports a two-stream training workspace from one sub task and imports it into another sub task
 * that already holds a block. The import replaces the target's streams and blocks and selects the
 * first stream. It then creates one block of the matching type per tool and recreates both the
 * image input link and the marking link between the chained tools.
 */
using System.Linq;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.IDE.Internal.Actions;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Sequences.Internal;
using Xunit;

namespace DeepLearning.Tests
{
    public class IdeWorkspaceTests
    {
        [Fact]
        public void ImportRebuildsOneBlockPerToolWithItsLinks()
        {
            using (var ide = new IdeSession())
            {
                var source = ide.Host.AddSubTask("Source");
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(source, "Classify");
                var analyze = new DeepLearningVisionProRedBlock { Name = "Analyze", ShowMarkingInput = true };
                source.AddChild(analyze);
                // Linking Classify's marking output to Analyze's marking input makes Analyze's
                // tool a child of Classify's tool, which the import is expected to rebuild.
                source.AddLink(classify, DeepLearningBlockBase.MarkingOutputPinName, analyze, DeepLearningBlockBase.MarkingInputPinName, false);
                source.AddEmptyStream();
                TestHost.AddBlock<DeepLearningVisionProBlueBlock>(source, "Locate");
                var archive = source.TrainingWorkspace.Export(true);

                var target = ide.Host.AddSubTask("Target");
                TestHost.AddBlock<DeepLearningVisionProBlueReadBlock>(target, "Old");
                // Rewound so the import reads the archive from its start.
                archive.Position = 0;
                TrainingWorkspaceActions.ImportWorkspace(target, archive);

                Assert.Equal(source.AvailableStreams, target.AvailableStreams);
                Assert.Equal(source.AvailableStreams[0], target.StreamName);
                // The Old block is gone; only the first stream's tools are present, in chain
                // order.
                Assert.Equal(new[] { "Classify", "Analyze" }, target.ChildDeepLearningBlocks.Select(b => b.Name));
                Assert.IsType<DeepLearningVisionProRedBlock>(target.GetBlockByName("Analyze"));
                var links = target.ChildComponents.OfType<SequenceLink>().Select(l => l.Name).ToArray();
                Assert.Contains("DeepLearningInputs.Image -> Classify.Image", links);
                Assert.Contains("Classify.Marking -> Analyze.Marking", links);
                Assert.Same(target.GetBlockByName("Classify").TrainingTool, target.GetBlockByName("Analyze").TrainingTool.Parent);

                // Selecting the second stream shows its single tool instead.
                target.StreamName = source.AvailableStreams[1];
                Assert.Equal(new[] { "Locate" }, target.ChildDeepLearningBlocks.Select(b => b.Name));
            }
        }
    }
}
