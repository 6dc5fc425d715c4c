/*
 * Exercises copy and paste of deep-learning blocks and sub tasks through the IDE clipboard.
 * Pasting a block back into its own sub task adds a second tool to the same training stream.
 * Pasting it into another sub task imports the tool under its original name. Pasting a sub task
 * gives it a workspace of its own holding the same tools. Property values such as Threshold travel
 * with each copy.
 */
using System.Linq;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Sequences;
using Xunit;

namespace DeepLearning.Tests
{
    public class IdeClipboardTests
    {
        [Fact]
        public void PastedBlockClonesItsToolInTheSameStreamAndImportsItElsewhere()
        {
            using (var ide = new IdeSession())
            {
                var subTask = ide.Host.AddSubTask("Task");
                var classify = TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                classify.Threshold = 0.25;
                var clipboard = ide.Ide.Clipboard();
                clipboard.Copy(new IBlock[] { classify });

                // The paste callback renames the block before adding it, so the stream then holds
                // both Classify and Copy; the names are sorted because tool order is not what is
                // checked.
                var copy = (DeepLearningBlockBase)clipboard.Paste(c => { ((Block)c).Name = "Copy"; subTask.AddChild(c); }).Single();
                Assert.Equal(new[] { "Classify", "Copy" }, subTask.TrainingStream.Tools.Select(t => t.Name).OrderBy(n => n));
                Assert.Equal(0.25, ((DeepLearningVisionProGreenBlock)copy).Threshold);

                var other = ide.Host.AddSubTask("Other");
                // Other has no tool named Classify, so the imported tool keeps that name.
                var imported = (DeepLearningVisionProGreenBlock)clipboard.Paste(other.AddChild).Single();
                Assert.Equal("Classify", other.TrainingStream.Tools.Single().Name);
                Assert.Equal(0.25, imported.Threshold);
            }
        }

        [Fact]
        public void PastedSubTaskGetsACopyOfItsWorkspace()
        {
            using (var ide = new IdeSession())
            {
                var subTask = ide.Host.AddSubTask("Task");
                TestHost.AddBlock<DeepLearningVisionProBlueBlock>(subTask, "Locate");
                var clipboard = ide.Ide.Clipboard();
                clipboard.Copy(new IBlock[] { subTask });

                var pasted = (DeepLearningVisionProSubTask)clipboard.Paste(c => ide.Host.App.AddSubTask((DeepLearningVisionProSubTask)c, "Pasted")).Single();
                // A different name and a different instance: the pasted sub task does not share
                // the source's workspace.
                Assert.NotEqual(subTask.WorkspaceName, pasted.WorkspaceName);
                Assert.NotSame(subTask.TrainingWorkspace, pasted.TrainingWorkspace);
                Assert.Equal("Locate", pasted.TrainingStream.Tools.Single().Name);
            }
        }
    }
}
