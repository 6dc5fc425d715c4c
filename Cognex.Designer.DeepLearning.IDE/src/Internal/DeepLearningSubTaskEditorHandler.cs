using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.Designer.Devices;
using Cognex.Designer.UI.Utils;
using System;
using System.Composition;
using System.Linq;
using Cognex.Designer.DeepLearning.Internal.Devices;
using ServiceLocatorCore = Cognex.ServiceLocator.Locator;

namespace Cognex.Designer.DeepLearning.IDE.Internal
{
    /// <summary>
    /// Closes editors that would show stale state when a subtask's device or stream changes, and
    /// stops training tools at shutdown.
    /// </summary>
    [Export(typeof(DeepLearningSubTaskEditorHandler))]
    [Shared]
    public class DeepLearningSubTaskEditorHandler
    {
        IHostApplication _application;
        IRegister _register;
        IDocumentManager _documentManager;

        [ImportingConstructor]
        public DeepLearningSubTaskEditorHandler(IRegister register, IHostApplication application)
        {
            _register = register;
            // The document manager may be absent. Every use of it below is null-conditional for
            // that reason.
            _documentManager = ServiceLocatorCore.Current.GetInstanceOrDefault<IDocumentManager>();
            if (_documentManager != null)
            {
                _documentManager.CurrentDocumentChanged += _documentManager_CurrentDocumentChanged;
            }
            _register.ComponentAdded += Register_ComponentAdded;
            _register.ComponentRemoving += Register_ComponentRemoving;
            _application = application;
            _application.ApplicationShutdownInitiated += _application_ApplicationShutdownInitiated;
            _application.ApplicationShuttingDown += _application_ApplicationShuttingDown;
        }

        /// <summary>
        /// Blocks the UI thread until every training workspace has closed. The wait message appears
        /// only if this takes longer than 100 ms.
        /// </summary>
        private void _application_ApplicationShuttingDown(object sender, EventArgs e)
        {
            // Waiter to block the main thread and display a please-wait message if needed.
            using (var waiter = ServiceLocatorCore.Current.GetInstanceOrDefault<IBackgroundWaiter>()?.Wait(Properties.Resources.InterruptingRunningViDiTools, TimeSpan.FromMilliseconds(100)))
            {
                // Interrupt running tools on all subtask trainingservers.
                // We now have to wait until the tools are definitely terminated.
                var subTasks = _register.FindComponents<DeepLearningSubTaskBase>();
                foreach (var subTask in subTasks)
                {
                    // waitForToolTermination makes shutdown wait until running tools have actually
                    // stopped.
                    subTask.TrainingWorkspace?.Close(disableOptimization: false, waitForToolTermination: true);
                }
            }
        }

        private void _application_ApplicationShutdownInitiated(object sender, System.ComponentModel.CancelEventArgs e) { }

        /// <summary>
        /// A subtask without a training workspace cannot be edited, so its editor is closed as soon
        /// as it becomes the current document.
        /// </summary>
        private void _documentManager_CurrentDocumentChanged(object sender, EventArgs e)
        {
            // Close the editor of a subtask that has no training workspace.
            var subTask = (sender as IDocumentManager).CurrentDocument?.Subject as DeepLearningSubTaskBase;
            if (subTask != null && subTask.TrainingWorkspace == null)
                CloseEditor(subTask);
        }

        /// <summary>
        /// Unsubscribes the handlers attached in Register_ComponentAdded, so a removed
        /// component no longer reaches this handler.
        /// </summary>
        private void Register_ComponentRemoving(object sender, ComponentEventArgs e)
        {
            IApplicationComponent component = _register.GetComponent(e.Handle.Ptr);
            if (component is IDeepLearningSubTask)
            {
                (component as IDeepLearningSubTask).TrainingDeviceChangedEvent -= SubTask_ResetTrainingDeviceEvent;
                (component as IDeepLearningSubTask).StreamNameChangedEvent -= SubTask_StreamChangedEvent;
            }
            if (component is ILocalDevice || component is IRemoteDevice)
            {
                (component as Device).Disconnected -= Device_Disconnected;
                (component as Device).Connected -= Device_Connected;

                // Subtasks bound to the removed device by name get an empty device name.
                var subTasks = _register.FindComponents<DeepLearningSubTaskBase>().Where(st => st.TrainingDeviceName == e.Handle.Name);
                foreach (var st in subTasks)
                    st.TrainingDeviceName = "";
            }
        }

        private void Register_ComponentAdded(object sender, ComponentEventArgs e)
        {
            IApplicationComponent component = _register.GetComponent(e.Handle.Ptr);

            if (component is IDeepLearningSubTask)
            {
                ((IDeepLearningSubTask)component).TrainingDeviceChangedEvent += SubTask_ResetTrainingDeviceEvent;
                ((IDeepLearningSubTask)component).StreamNameChangedEvent += SubTask_StreamChangedEvent;
            }

            if (component is ILocalDevice || component is IRemoteDevice)
            {
                (component as Device).Disconnected += Device_Disconnected;
                (component as Device).Connected += Device_Connected;
            }
        }

        /// <summary>
        /// A device coming back is assigned to every subtask that currently has no device of that
        /// kind. This goes through the property object, not the typed setter.
        /// </summary>
        private void Device_Connected(object sender, EventArgs e)
        {
            var device = sender as TrainingDevice;
            if (device != null)
            {
                // ISP-5579: Initialize Empty SubTasks with DeviceName after new device is available again
                var subTasks = _register.FindComponents<DeepLearningSubTaskBase>()
                    .Where(st => st.TrainingDevice == null);

                foreach (var st in subTasks)
                {
                    var deviceNameProperty = st.GetProperty("TrainingDeviceName");
                    if (deviceNameProperty != null)
                        deviceNameProperty.Value = device.Handle.Name;
                }
            }
            var runtimeDevice = sender as RuntimeDevice;
            if (runtimeDevice != null)
            {
                // ISP-5579: Initialize Empty SubTasks with DeviceName after new device is available again
                var subTasks = _register.FindComponents<DeepLearningSubTaskBase>()
                    .Where(st => st.RuntimeDevice == null);

                foreach (var st in subTasks)
                {
                    var deviceNameProperty = st.GetProperty("RuntimeDeviceName");
                    if (deviceNameProperty != null)
                        deviceNameProperty.Value = runtimeDevice.Handle.Name;
                }
            }
        }

        /// <summary>
        /// An empty path closes the subtask's main editor. DatabasePath closes its database editor
        /// instead.
        /// </summary>
        private void CloseEditor(IDeepLearningSubTask st)
        {
            _documentManager?.CloseEditor(st, "");
        }

        private void CloseDatabaseEditor(IDeepLearningSubTask st)
        {
            _documentManager?.CloseEditor(st, DeepLearningBlockDocumentProvider.DatabasePath);
        }

        private void CloseChildEditor(IProjectComponentContainer pc)
        {
            foreach (var child in pc.ChildComponents.OfType<IApplicationComponent>())
                _documentManager?.CloseEditor(child, "");
        }

        /// <summary>
        /// Only subtasks whose training device is the sender lose their editor.
        /// </summary>
        private void Device_Disconnected(object sender, EventArgs e)
        {
            var subTasks = ServiceLocatorCore.Current.GetInstance<IRegister>().FindComponents<DeepLearningSubTaskBase>();
            foreach (DeepLearningSubTaskBase st in subTasks)
            {
                if (st.TrainingDevice == sender)
                {
                    CloseEditor(st);
                }
            }
        }

        /// <summary>
        /// ISP-3948: This event  will be called when training device is changed by a deviceconnect or disconnect.
        /// We don't know which process caused this change so we close all opened VisionBlocks and their database editors.
        /// </summary>
        /// <param name="subTask">Sender</param>
        /// <param name="newDevice">The successfully connected device</param>
        /// <param name="oldDevice">The previously connected device</param>
        private void SubTask_ResetTrainingDeviceEvent(IDeepLearningSubTask subTask, TrainingDevice newDevice, TrainingDevice oldDevice)
        {
            // Children are closed first, then the subtask's own editor and its database editor.
            CloseChildEditor(subTask);
            CloseEditor(subTask);
            CloseDatabaseEditor(subTask);
        }

        /// <summary>
        /// ISP-3948: This event  will be called when DL subtask stream is changed.
        /// We close all opened database editors and visionblock configs related to the subtask.
        /// </summary>
        /// <param name="subTask">Sender</param>
        /// <param name="newStream">The name of the new selected stream</param>
        /// <param name="oldStream">The name of the previous selected stream</param>
        private void SubTask_StreamChangedEvent(IDeepLearningSubTask subTask, string newStream, string oldStream)
        {
            CloseChildEditor(subTask);
            CloseDatabaseEditor(subTask);
        }
    }
}
