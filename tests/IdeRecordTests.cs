/*
 * Checks where record viewing is offered. The View Records entry and the Record document are
 * available for a sub task with a training device. They are not available for a runtime block, and
 * the entry is disabled once the sub task's training device name is cleared.
 */
using Cognex.Designer.DeepLearning.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class IdeRecordTests
    {
        [Fact]
        public void ViewRecordsOpensTheRecordDocumentOfSubTasksWithAWorkspace()
        {
            using (var ide = new IdeSession())
            {
                var subTask = ide.Host.AddSubTask();
                Assert.True(ide.Ide.ContextMenu(subTask)["ViewRecords"]);
                Assert.True(ide.Ide.Documents.CanEdit(subTask, "Record"));

                var block = ide.Host.App.AddBlock(new DeepLearningVisionProRuntimeBlock(), "Runtime");
                Assert.False(ide.Ide.ContextMenu(block).ContainsKey("ViewRecords") || ide.Ide.Documents.CanEdit(block, "Record"));

                subTask.TrainingDeviceName = "";
                Assert.False(ide.Ide.ContextMenu(subTask)["ViewRecords"]);
            }
        }
    }
}
