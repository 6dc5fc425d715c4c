/*
 * Checks deploying a sub-task: it is refused while its tool is untrained, copies the runtime
 * workspace and training archive into the target folder once trained, switches the sub-task to Run
 * and removes both files from the project, even when deployment fails with an I/O error.
 */
using System;
using System.IO;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.VisionPro;
using Xunit;

namespace DeepLearning.Tests
{
    public class DeploymentTests
    {
        [Fact]
        public void DeployingExportsTheWorkspacesAndCleansTheProject()
        {
            using (var host = new TestHost())
            {
                var subTask = host.AddSubTask();
                TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Classify");
                var target = Path.Combine(host.Folder, "Deployed");
                var settings = new DeploymentSettings { DeploymentFolder = target };
                // An untrained tool makes Deploy throw before anything is created, so the target
                // folder does not exist.
                Assert.Throws<InvalidOperationException>(() => host.Deployment.Deploy(settings));
                Assert.False(Directory.Exists(target));

                subTask.TrainingStream.Tools["Classify"].Train();
                host.Deployment.Deploy(settings);
                var workspaceFile = Path.GetFileName(subTask.RuntimeWorkspacePath);
                Assert.True(File.Exists(Path.Combine(target, DeepLearningSubTaskBase.RuntimeWorkspacesDirectory, workspaceFile)));
                Assert.True(File.Exists(Path.Combine(target, DeepLearningSubTaskBase.TrainingArchiveDirectory, Path.GetFileName(subTask.TrainingWorkspaceArchivePath))));
                Assert.Equal(DeepLearningMode.Run, subTask.InternalMode);
                Assert.False(File.Exists(subTask.RuntimeWorkspacePath));
                Assert.False(File.Exists(subTask.TrainingWorkspaceArchivePath));

                // A deployment that fails after the files were written removes them from the project as well.
                File.WriteAllText(Path.Combine(host.Folder, "NotAFolder"), "");
                Assert.ThrowsAny<IOException>(() => host.Deployment.Deploy(new DeploymentSettings { DeploymentFolder = Path.Combine(host.Folder, "NotAFolder", "x") }));
                Assert.False(File.Exists(subTask.RuntimeWorkspacePath));
                // The archive's whole directory goes, not just the file.
                Assert.False(Directory.Exists(Path.GetDirectoryName(subTask.TrainingWorkspaceArchivePath)));
            }
        }
    }
}
