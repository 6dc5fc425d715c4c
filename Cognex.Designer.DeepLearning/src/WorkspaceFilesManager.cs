/*
 * Tracks runtime workspace files in the project's RuntimeWorkspaces folder and deletes the ones a
 * workspace change has superseded. UploadRuntimeWorkspace has the owning block load a file, then
 * copies it under the workspace's unique name. OnWorkspaceChanged appends names to a queue. OnSave
 * deletes every queued name's file except the last and trims the queue to that name. OnStop
 * deletes every file except the first name's and leaves the queue alone. Deletion errors are
 * logged, not thrown.
 */
using Cognex.Designer.DeepLearning.Internal.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using ViDi2;
using ViDi2.Common.Utilities;
using Exception = System.Exception;

namespace Cognex.Designer.DeepLearning
{
    using ServiceLocator = ViDi2.Common.Utilities.ServiceLocator;

    // This is used to mimic the existing v1 workspace file behavior
    // During normal save, everything should stay the same begin at bottom of the list
    // During a workspaces an add and delete will be done and change should be saved on the save event.
    // Goal is to keep the existing file order, while still being able to remove appropriate files at the correct save/changed events.
    public class WorkspaceFilesManager : IManageWorkspaceFiles, IUploadRuntimeWorkspaces
    {
        /// <summary>
        /// Ordered oldest first and may contain null. A first change from no workspace to B gives
        /// [null, B], and the null entry maps to no path, so no file is deleted for it.
        /// </summary>
        private List<string> WorkspaceQueue { get; } = new List<string>();

        public WorkspaceFilesManager(IAddWorkspaceFromFileToList addFromFileToListManager, ILogErrors errorLogger)
        {
            AddFromFileToListManager = addFromFileToListManager;
            ErrorLogger = errorLogger;
        }

        private IAddWorkspaceFromFileToList AddFromFileToListManager { get; }
        private ILogErrors ErrorLogger { get; }

        /// <summary>
        /// Recomputed on each access. It is null when no local project path is known, which makes
        /// GetRuntimeWorkspacePath return null and UploadRuntimeWorkspace throw.
        /// </summary>
        internal virtual string RuntimeWorkspacesDirectory
        {
            get
            {
                string localPath = null;
                string localProjectPath = ServiceLocator.Instance.GetExistingInstance<IProvideProjectSourceData>().LocalProjectPath;
                if (localProjectPath != null)
                {
                    localPath = ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>()
                        .CombinePaths(localProjectPath, RelativeRuntimeWorkspacesDirectory);
                }
                return localPath;
            }
        }

        public static readonly string RelativeRuntimeWorkspacesDirectory = "RuntimeWorkspaces";
        public static readonly string RuntimeWorkspaceExtension = ".vrws";


        public string UploadRuntimeWorkspace(string runtimeWorkspaceFilePath)
        {
            if (!ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>()
                .DoesFileExist(runtimeWorkspaceFilePath))
            {
                throw new InvalidArgumentException("No file found at the path provided");
            }
            if (RuntimeWorkspacesDirectory == null)
            {
                throw new ViDi2.InvalidOperationException("No local project path registered");
            }

            // Loading happens before the copy so the file can be named after the unique name. The
            // owner also sets its WorkspaceName, which may call OnWorkspaceChanged and queue the
            // new name.
            string workspaceName = AddFromFileToListManager.AddWorkspaceFromFileToList(runtimeWorkspaceFilePath).UniqueName;

            if (!ServiceLocator.Instance
                .GetExistingInstance<IProvideFileOperations>().DoesDirectoryExist(RuntimeWorkspacesDirectory))
            {
                ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>()
                   .CreateDirectory(RuntimeWorkspacesDirectory);
            }
            ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>()
                .CopyFile(runtimeWorkspaceFilePath, GetRuntimeWorkspacePath(workspaceName));

            return workspaceName;
        }

        public void OnWorkspaceChanged(string previousWorkspaceName, string newWorkspaceName)
        {
            // Example: changing A to B gives [A, B], and a later change to C gives [A, B, C]. A
            // save then deletes A and B and keeps C, while a stop without a save deletes B and C
            // and keeps A, the one the saved project still refers to.
            if (WorkspaceQueue.Count == 0) // First change should just add both.
            {
                WorkspaceQueue.Add(previousWorkspaceName);
            }
            WorkspaceQueue.Add(newWorkspaceName);
        }

        public void OnSave()
        {
            // Each name is compared with the current last name, so copies of the current name
            // elsewhere in the queue are kept. An empty queue deletes nothing. Deletions run in
            // parallel.
            WorkspaceQueue.Where(ws => ws != WorkspaceQueue.Last())
                .AsParallel()
                .ForAll(DeleteRuntimeWorkspaceFromFiles);

            // Afterwards only the current name, or repeats of it, remains, so the next change
            // starts a new list from it.
            WorkspaceQueue.RemoveAll(ws => ws != WorkspaceQueue.Last());
        }

        public void OnStop()
        {
            // With zero or one name nothing has been superseded, so nothing is deleted. Because
            // the queue is not trimmed here, a later save still sees every queued name.
            if (WorkspaceQueue.Count > 1)
            {
                WorkspaceQueue.Where(ws => ws != WorkspaceQueue.First())
                    .AsParallel()
                    .ForAll(DeleteRuntimeWorkspaceFromFiles);
            }
        }

        /// <summary>
        /// Example: name W in project folder P gives P/RuntimeWorkspaces/W.vrws through
        /// Path.Combine. A null name or an unknown project path gives null.
        /// </summary>
        public virtual string GetRuntimeWorkspacePath(string workspaceName)
        {
            if (workspaceName != null && RuntimeWorkspacesDirectory != null)
            {
                return ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>()
                    .CombinePaths(RuntimeWorkspacesDirectory, workspaceName + RuntimeWorkspaceExtension);
            }
            return null;
        }

        /// <summary>
        /// Runs inside parallel loops and catches its own exceptions, so one failed delete is
        /// logged and does not stop the others. A missing file or null path is skipped.
        /// </summary>
        internal virtual void DeleteRuntimeWorkspaceFromFiles(string workspaceName)
        {
            try
            {
                var runtimeFilePath = GetRuntimeWorkspacePath(workspaceName);
                if (runtimeFilePath != null && ServiceLocator.Instance
                    .GetExistingInstance<IProvideFileOperations>().DoesFileExist(runtimeFilePath))
                {
                    ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>()
                        .DeleteFile(runtimeFilePath);
                }
            }
            catch (Exception e)
            {
                ErrorLogger.LogError(e.Message);
            }
        }
    }
}
