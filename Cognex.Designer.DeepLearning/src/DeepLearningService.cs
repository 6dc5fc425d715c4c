/*
 * Keeps lists of the project's deep learning runtime blocks and sub tasks, and passes project save
 * and stop events on to them. Blocks add themselves through AddRuntimeBlock. RemoveRuntimeBlock
 * moves a block to a separate removed list instead of dropping it, so removed blocks still receive
 * OnSave and OnStop and can delete their superseded workspace files. On a save, sub tasks save
 * their training workspaces after all blocks have handled the save.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.Core.Project;
using Cognex.Diagnostics.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cognex.Designer.DeepLearning
{
    [TypeName("DeepLearning")]
    [Layer(ApplicationLayer.ApplicationService, LoadPriority)]
    public class DeepLearningService : ProjectComponentContainerService, IDisposable, IDeepLearningService
    {
        private static readonly ILogger _logger = LogManager.GetLogger(typeof(DeepLearningService));

        public List<DeepLearningRuntimeBlockBase> DlRuntimeBlocks { get; } = new List<DeepLearningRuntimeBlockBase>();
        /// <summary>
        /// Nothing in this class ever clears this list, so removed blocks keep getting save and
        /// stop calls for the service's lifetime.
        /// </summary>
        private List<DeepLearningRuntimeBlockBase> RemovedDlRuntimeBlocks { get; } = new List<DeepLearningRuntimeBlockBase>();
        public List<DeepLearningSubTaskBase> DlSubTasks { get; } = new List<DeepLearningSubTaskBase>();

        public DeepLearningService(IProjectSource projectSource, IProjectOverrideConfiguration projectOverrideConfiguration)
            : base(projectSource, projectOverrideConfiguration)
        {
            // Saving a project saves the sub tasks' training workspaces and makes superseded workspace files get deleted.
            projectSource.ProjectChanged += ProjectSourceOnProjectChanged;
        }

        private void ProjectSourceOnProjectChanged(object sender, ProjectChangedEventArgs e)
        {
            if (e.Change == ProjectChange.ProjectSaved)
            {
                // PLINQ ForAll runs each block's OnSave on worker threads in no fixed order, so
                // OnSave must not depend on the calling thread or on other blocks.
                DlRuntimeBlocks.AsParallel().ForAll(b => b.OnSave());
                RemovedDlRuntimeBlocks.AsParallel().ForAll(b => b.OnSave());
                DlSubTasks.ForEach(s => s.SaveWorkspace());
            }
        }

        protected override void OnStop()
        {
            DlRuntimeBlocks.AsParallel().ForAll(b => b.OnStop());
            RemovedDlRuntimeBlocks.AsParallel().ForAll(b => b.OnStop());
        }

        public const string DisplayName = "DeepLearningService";
        private const double LoadPriority = -500000;

        void IDisposable.Dispose() { }

        protected override string GetServiceName()
        {
            return DisplayName;
        }

        public void AddRuntimeBlock(DeepLearningRuntimeBlockBase block)
        {
            DlRuntimeBlocks.Add(block);
        }

        public void RemoveRuntimeBlock(DeepLearningRuntimeBlockBase block)
        {
            // The block is appended to the removed list even if it was not in DlRuntimeBlocks. A
            // second call appends it again, and it then gets OnSave and OnStop once per entry.
            DlRuntimeBlocks.Remove(block);
            RemovedDlRuntimeBlocks.Add(block);
        }

        public void AddSubTask(DeepLearningSubTaskBase subTask)
        {
            DlSubTasks.Add(subTask);
        }

        public void RemoveSubTask(DeepLearningSubTaskBase subTask)
        {
            DlSubTasks.Remove(subTask);
        }

        public void Serialize(IWriteableProject project) //Avoiding saving of tags
        {
        }
    }
}
