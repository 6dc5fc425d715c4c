using Cognex.Designer.Core;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.Designer.DeepLearning.Internal;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.Internal.Interfaces;
using Cognex.Designer.DeepLearning.Properties;
using Cognex.Designer.Sequences;
using Cognex.Diagnostics.Logging;
using System;
using System.Linq;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.Runtime;
using IInitialization = Cognex.Designer.Core.IInitialization;
using IWorkspace = ViDi2.Runtime.IWorkspace;
using IControl = ViDi2.Runtime.IControl;
using IStream = ViDi2.Runtime.IStream;
using Exception = System.Exception;

namespace Cognex.Designer.DeepLearning
{
    using ServiceLocator = ViDi2.Common.Utilities.ServiceLocator;

    [TypeName("DeepLearningRuntimeBlockBase")]
    public abstract class DeepLearningRuntimeBlockBase : ConfigurableBlock, IDeepLearningRuntimeBlock, ILogErrors, IAddWorkspaceFromFileToList
    {
        protected static readonly ILogger Logger = LogManager.GetLogger("Cognex.Designer.DeepLearning.RuntimeBlock");
        private ISample _sample;
        private string _workspaceName;
        private string _workspaceDisplayName;

        private Lazy<IManageWorkspaceFiles> _workspaceFilesManager;

        protected DeepLearningRuntimeBlockBase()
        {
            // RuntimeDeviceReferenceService holds its reference in a Lazy, so every block built
            // from the same service instance shares one device reference.
            RuntimeDeviceReference = ServiceLocator.Instance.GetNewInstance<IRuntimeDeviceReferenceService>().GetReference();
            SubscribeToReferenceEvents();

            // Deferred because the factory receives this block, and it must not be used before
            // construction finishes.
            _workspaceFilesManager = new Lazy<IManageWorkspaceFiles>(() =>
                ServiceLocator.Instance.GetNewInstance<IManageWorkspaceFilesFactory>().Create(this, this));

            // When the service is not registered, the block is simply not tracked and will never
            // get OnSave or OnStop calls.
            ServiceLocator.Instance.GetExistingInstance<IDeepLearningServiceProvider>().GetService()?.AddRuntimeBlock(this);
        }

        private IReference<IRuntimeDevice> RuntimeDeviceReference { get; }
        public bool IsRegistrationCompleted { get; internal set; }

        private IManageWorkspaceFiles WorkspaceFilesManager => _workspaceFilesManager.Value;

        [Published]
        public virtual ISample Sample { get => _sample; protected internal set => SetBackingField(ref _sample, value); }

        [Published]
        public IRuntimeDevice RuntimeDevice => RuntimeDeviceReference.Source;

        [Published]
        public virtual IControl Control => RuntimeDevice?.Control;

        [Published]
        public virtual IWorkspace Workspace { get; protected internal set; }

        [Published]
        public DeepLearningRuntimeBlockBase Instance => this;

        /// <summary>
        /// The property should always be saved as part of the project.
        /// </summary>
        [Saved]
        public virtual string WorkspaceName
        {
            [Published]
            get => _workspaceName;

            set
            {
                // Check to ensure any setting do not throw out expected behaviors and messages
                if (value != _workspaceName)
                {
                    // store last name in case of deserialize error
                    var previousWorkspaceName = _workspaceName;
                    // The name is assigned before the lookup because
                    // SetWorkspaceUsingWorkspaceName reads WorkspaceName; on failure the previous
                    // name is restored and nothing else changes.
                    try
                    {
                        _workspaceName = value;
                        SetWorkspaceUsingWorkspaceName();
                    }
                    catch (Exception e)
                    {
                        Logger.Error(e.Message);
                        _workspaceName = previousWorkspaceName;
                        return;
                    }

                    // Need to dispose the image if working with a new ws
                    Sample?.Dispose();
                    Sample = null;
                    // This removes the previous workspace from the device control; it does not
                    // delete its file.
                    RemoveWorkspaceFromList(previousWorkspaceName);

                    // set the new filepath, clearing out the old one
                    if (IsRegistrationCompleted)
                    {
                        // Changes made while registration is still running are deserialization,
                        // not user edits, so they are not queued for file deletion.
                        WorkspaceFilesManager.OnWorkspaceChanged(previousWorkspaceName, _workspaceName);
                    }
                }
            }
        }

        [Saved]
        public virtual string WorkspaceDisplayName
        {
            get => _workspaceDisplayName;
            set => SetBackingField(ref _workspaceDisplayName, value);
        }

        public virtual IImage Image { get; protected set; }

        [Published]
        public string UploadRuntimeWorkspace(string runtimeWorkspaceFilePath) =>
            WorkspaceFilesManager.UploadRuntimeWorkspace(runtimeWorkspaceFilePath);

        /// <summary>
        /// Called once when the instance is added to the configuration.
        /// </summary>
        public void Adding() { }

        /// <summary>
        /// Called after the instance has been added to the configuration.
        /// </summary>
        public void Added() { }

        /// <summary>
        /// Override this method to release all of the application specific resources.
        /// </summary>
        public virtual void Removing()
        {
            ServiceLocator.Instance.GetExistingInstance<IDeepLearningServiceProvider>().GetService()?.RemoveRuntimeBlock(this);
        }

        /// <summary>
        /// Called when the instance has been completely removed from the configuration.
        /// </summary>
        public virtual void Removed()
        {
            // Setting WorkspaceName to null removes the current workspace from the control and,
            // once registration is done, queues its file for deletion.
            CleanupProductSpecificEventHandlers();

            // Keeping this now more generic to make sure all resources are clean
            WorkspaceName = null;
            UnsubscribeFromReferenceEvents();
        }

        public virtual void OnSave()
        {
            WorkspaceFilesManager.OnSave();
        }

        public virtual void OnStop()
        {
            WorkspaceFilesManager.OnStop();
        }

        public abstract Tag OverallResultsTag { get; }

        protected internal abstract void RegisterOverallResultsTag();
        protected internal abstract void CleanupProductSpecificEventHandlers();

        // this will load the given workspace into the share control given a workspace file path.
        public virtual IWorkspace AddWorkspaceFromFileToList(string filePath)
        {
            // A new GUID is used as the unique name, which also becomes the name of the copied
            // runtime file.
            var name = Guid.NewGuid().ToString();
            var ws = AddWorkspaceToList(name, filePath);
            // This setter runs SetWorkspaceUsingWorkspaceName, which finds the workspace just
            // added and assigns Workspace.
            WorkspaceName = ((ViDi2.IWorkspace)ws).UniqueName;

            // set the workspace display name - should be the "name" of the file.
            WorkspaceDisplayName = ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>().GetFileNameWithoutExtension(filePath);

            return ws;
        }

        public virtual IWorkspace AddWorkspaceToList(string name, string filePath)
        {
            // The workspace is added before its stream count can be checked, so a rejected
            // workspace has to be removed again.
            var workspace = Control.Workspaces.Add(name, filePath);
            // only support 1-camera/2-line-scanner workspaces
            if (GetStreamCount(workspace) > 1)
            {
                RemoveWorkspaceFromList(((ViDi2.IWorkspace)workspace).UniqueName);
                throw new InvalidArgumentException(Resources.OnlyWorkspacesWithASingleStreamAreSupported);
            }

            return workspace;
        }

        public virtual void RemoveWorkspaceFromList(string workspaceName)
        {
            if (workspaceName != null && DoesWorkspaceExist(workspaceName))
            {
                Control.Workspaces.Remove(workspaceName);
            }
        }

        public virtual IWorkspace GetWorkspaceFromList(string workspaceName)
        {
            // Single throws if no workspace or more than one has this name; call
            // DoesWorkspaceExist first.
            return Control.Workspaces.Single(ws => ((ViDi2.IWorkspace)ws).UniqueName == workspaceName);
        }

        public virtual bool DoesWorkspaceExist(string workspaceName)
        {
            // Returns false when no device is connected or the control has no workspace
            // collection.
            return Control?.Workspaces?.Any(ws => ((ViDi2.IWorkspace)ws).UniqueName == workspaceName) ?? false;
        }

        public void LogError(string message)
        {
            Logger.Error(message);
        }

        public object GetInternalObject()
        {
            return this;
        }

        #region Private PrivateInterface

        internal void SubscribeToReferenceEvents()
        {
            RuntimeDeviceReference.Connected += RuntimeDeviceReference_Connected;
            RuntimeDeviceReference.Disconnected += RuntimeDeviceReference_Disconnected;
        }

        internal virtual void UnsubscribeFromReferenceEvents()
        {
            RuntimeDeviceReference.Connected -= RuntimeDeviceReference_Connected;
            RuntimeDeviceReference.Disconnected -= RuntimeDeviceReference_Disconnected;
        }

        private void RuntimeDeviceReference_Connected(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(RuntimeDevice));
        }

        private void RuntimeDeviceReference_Disconnected(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(RuntimeDevice));
        }

        #endregion

        // Execute after Register of all attributes has completed. Any setup can be completed at this point.
        protected override void OnRegisterComplete()
        {
            // The workspace can only be resolved after every registration, loaded and new, has
            // completed.
            base.OnRegisterComplete();

            // only after all registrations (loaded+new) we can set the workspace from filename (if it exists)
            SetWorkspaceUsingWorkspaceName();

            // Only registered when no tag exists yet, so a loaded project keeps its existing tag.
            if (OverallResultsTag == null)
            {
                RegisterOverallResultsTag();
            }
            // From here on, workspace changes are reported to the files manager.
            IsRegistrationCompleted = true;
        }

        // Set the workspace from the loaded list, or from its runtime file if it exists
        protected internal virtual void SetWorkspaceUsingWorkspaceName()
        {
            // An already loaded workspace is preferred; otherwise the runtime file in the project
            // folder is loaded if it exists and a device is connected, else Workspace becomes null.
            IWorkspace ws = DoesWorkspaceExist(WorkspaceName) ? GetWorkspaceFromList(WorkspaceName) : null;
            if (ws == null && Control != null && ServiceLocator.Instance.GetExistingInstance<IProvideFileOperations>().DoesFileExist(WorkspaceFilesManager.GetRuntimeWorkspacePath(WorkspaceName)))
            {
                ws = AddWorkspaceToList(WorkspaceName, WorkspaceFilesManager.GetRuntimeWorkspacePath(WorkspaceName));
            }
            Workspace = ws;
        }

        /// <summary>
        /// Single is valid because AddWorkspaceToList rejects workspaces with more than one stream;
        /// zero streams would still throw.
        /// </summary>
        protected internal virtual IStream Stream => Workspace?.Streams.Single();

        protected internal virtual int GetStreamCount(IWorkspace workspace)
        {
            return workspace.Streams.Count;
        }
    }
}
