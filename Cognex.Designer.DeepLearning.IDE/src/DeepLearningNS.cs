/*
 * Connects deep learning blocks and sub tasks to the IDE through MEF exports: editors, an error
 * searcher, a sequence toolbar and remote device tooltips. Opening a sub task goes through
 * DeepLearningSubTaskEditor. When the sub task has no training workspace, it shows
 * DeepLearningSubTaskEditorWindow in place of the normal editor. That window lets the user clone
 * the workspace from another training device that already holds one with the same name, or import
 * it from a file. Both paths then reopen the regular editor through the document manager. A
 * validation rule rejects blank stream names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Composition;
using System.Windows.Documents;

using Cognex.Designer.Core;
using Cognex.Designer.Core.ObjectModel;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Internal.TypeLoader;
using Cognex.Diagnostics;
using Cognex.Designer.IDE;
using Cognex.Designer.IDE.Explorer.Internal;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.Visualization;
using Cognex.Designer.IDE.Internal;
using Cognex.Designer.IDE.Internal.Search;
using Cognex.Designer.Editor;
using Cognex.Designer.UI.Utils;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.Sequences;
using Cognex.ServiceLocator;
using Cognex.Designer.Devices;
using Cognex.Designer.Sequences.IDE.Internal.Controls;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Controls;
using Cognex.Designer.DeepLearning.Internal;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.IDE.Internal.View;
using Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel;
using Cognex.Designer.DeepLearning.IDE.Internal.Actions;
using ViDi2;
using ViDi2.Training;
using ViDi2.UI;
using Exception = System.Exception;

namespace Cognex.Designer.DeepLearning.IDE
{
    /// <summary>
    /// The executing assembly is captured once, when the type is first used, and shared through a
    /// static field.
    /// </summary>
    public static class AssemblyReference
    {
        public static readonly System.Reflection.Assembly Get = System.Reflection.Assembly.GetExecutingAssembly();
    }

    public class BlankStreamNameValidationRule : System.Windows.Controls.ValidationRule
    {
        public
        override System.Windows.Controls.ValidationResult Validate(object value,
            System.Globalization.CultureInfo cultureInfo)
        {
            // Convert.ToString turns null into an empty string, so both null and "" fail.
            // Whitespace-only text such as "  " passes.
            if (string.IsNullOrEmpty(Convert.ToString(value)))
            {
                return new System.Windows.Controls.ValidationResult(false, DeepLearning.IDE.Properties.Resources.StreamNameCannotBeBlank);
            }
            else
            {
                return new System.Windows.Controls.ValidationResult(true, null);
            }
        }
    }

    /// <summary>
    /// Editor for DeepLearningBlockBase subjects; opening always hands the subject to the document
    /// manager.
    /// </summary>
    [Export(typeof(IObjectEditor))]
    public class InputOutputBlockEditor : ObjectEditor<DeepLearningBlockBase>
    {
        private readonly ISupportedTypes _supportedTypes;

        [ImportingConstructor]
        public InputOutputBlockEditor(IDevEnvModeProvider modeProvider, [Import("SubTask")]  ISupportedTypes supportedTypes)
            : base(modeProvider)
        {
            _supportedTypes = supportedTypes;
        }


        override public void Open(IApplicationComponent subject, string path = "")
        {
            IDocumentManager docManager = Locator.Current.GetInstance<IDocumentManager>();
            docManager.GetEditor(subject, path, true);
        }
    }


    /// <summary>
    /// Reports problems for the explorer. Only deep learning blocks are examined.
    /// </summary>
    [Export(typeof(ISystemSearcher))]
    class DeepLearningSearcher : ApplicationComponent, ISystemSearcher
    {
        /// <summary>
        /// Gives one error for a block whose training tool status is not ready. Ready blocks and
        /// any other component give an empty array.
        /// </summary>
        public ErrorInformation[] ErrorSearch(IApplicationComponent component)
        {
            var errors = new List<ErrorInformation>();

            if (component is DeepLearningBlockBase)
            {
                if (!(component as DeepLearningBlockBase).TrainingTool.Status.IsReady)
                {
                    errors.Add(new ErrorInformation(
                        Cognex.Designer.DeepLearning.IDE.Properties.Resources.DeepLearning,
                        Cognex.Designer.DeepLearning.IDE.Properties.Resources.TheDeepDearningBlockHasNotBeenTrained,
                        component.Handle.Name,
                        true)); // show error sign in explorer
                }
            }

            return errors.ToArray();
        }

        /// <summary>
        /// Returns null, not an empty array, for every component and filter.
        /// </summary>
        public TagSearchReference[] Search(IApplicationComponent component, System.Text.RegularExpressions.Regex filter)
        {
            return null;
        }
    }


    [Export(typeof(IObjectEditor))]
    public class DeepLearningSubTaskEditor : ObjectEditor<DeepLearningSubTaskBase>
    {
        private readonly ISupportedTypes _supportedTypes;
        private readonly IWindowManager _windowManager;

        [ImportingConstructor]
        public DeepLearningSubTaskEditor(IDevEnvModeProvider modeProvider, [Import("SubTask")]  ISupportedTypes supportedTypes,
            IWindowManager windowManager)
            : base(modeProvider)
        {
            _supportedTypes = supportedTypes;
            _windowManager = windowManager;
        }

        // Does not open Records folder in Explorer
        public override bool CanOpen(IApplicationComponent subject, string path = "")
        {
            // The comparison is exact and case-sensitive, so "Records" or "record" fall through to
            // the base check.
            return path != "Record" && base.CanOpen(subject, path);
        }

        /// <summary>
        /// A sub task with no training workspace gets a modal setup dialog. Otherwise the document
        /// manager opens the editor at the given path.
        /// </summary>
        override public void Open(IApplicationComponent subject, string path = "")
        {
            // get current workspace from device
            var subtask = subject as DeepLearningSubTaskBase;
            var trainWorkspace = subtask.TrainingWorkspace;
            if (trainWorkspace == null)
            {
                var window = new DeepLearningSubTaskEditorWindow(subject as DeepLearningSubTaskBase);
                _windowManager.ShowCenteredDialog(window);
            }
            else
            {
                // open the regular editor
                IDocumentManager docManager = Locator.Current.GetInstance<IDocumentManager>();
                docManager.GetEditor(subject, path);
            }
        }
    }

    public partial class DeepLearningSubTaskEditorWindow : Window
    {
        /// <summary>
        /// The sub task whose workspace the dialog creates; every property and button handler reads
        /// it.
        /// </summary>
        DeepLearningSubTaskBase Subject;

        public DeepLearningSubTaskEditorWindow(DeepLearningSubTaskBase subject)
        {
            Subject = subject;
            InitializeComponent();
            // The window is its own data context, so its bindings resolve against the visibility
            // properties and TrainingDevices below.
            this.DataContext = this;
        }

        /// <summary>
        /// Visible only when the sub task has no training device. NoTrainingWorkspaceVisibility
        /// below is its exact opposite.
        /// </summary>
        public Visibility NoDeviceVisibility
        {
            get
            {
                if (Subject.TrainingDevice == null)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        public Visibility NoTrainingWorkspaceVisibility
        {
            get
            {
                if (Subject.TrainingDevice == null)
                    return Visibility.Collapsed;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Re-queried on each read. It lists the names of registered training devices that have a
        /// Control and already hold a workspace named like the sub task's, which are the sources
        /// Clone_Click can copy from.
        /// </summary>
        public IEnumerable<string> TrainingDevices =>
           Locator.Current.GetInstance<IRegister>().FindComponents<TrainingDevice>().Where(t => t.Control != null && t.Control.Workspaces.Names.Contains(Subject.WorkspaceName)).Select(a => a.Name);

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Clone_Click(object sender, RoutedEventArgs e)
        {
            // The name chosen in the ServiceNames selector; null or empty skips cloning but still
            // opens the editor and closes.
            string selectedDevice = (string)ServiceNames.SelectedValue;
            if (selectedDevice != null && selectedDevice != "")
            {
                // Single throws when no training device, or more than one, has the selected name.
                var sourceWorkspace = Locator.Current.GetInstance<IRegister>().FindComponents<TrainingDevice>().Single(b => b.Name == selectedDevice).Control.Workspaces[Subject.WorkspaceName];
                if (!sourceWorkspace.IsOpen)
                    sourceWorkspace.Open();
                Exception exception = null;
                using (Waiter.Wait(DeepLearning.IDE.Properties.Resources.CloningWorkspace))
                {
                    try
                    {
                        // Copies the source by exporting it and adding the result to the sub
                        // task's own device under the same workspace name. Any exception is kept
                        // so the error box appears only after the wait indicator is disposed.
                        Subject.TrainingDevice.Control.Workspaces.Add(Subject.WorkspaceName, sourceWorkspace.Export());
                    }
                    catch (Exception exc)
                    {
                        exception = exc;
                    }
                }
                if (exception != null)
                    MessageBoxHelper.ShowError(DeepLearning.IDE.Properties.Resources.ImportFailed + " " + exception.Message, DeepLearning.IDE.Properties.Resources.ImportFailed);

            }

            // Runs whether cloning succeeded, failed or was skipped.
            GetEditor();
            Close();
        }



        static IBackgroundWaiter Waiter
        {
            // Resolved from the locator on every access rather than cached.
            get { return Locator.Current.GetInstance<IBackgroundWaiter>(); }
        }

        private void GetEditor()
        {
            IDocumentManager docManager = Locator.Current.GetInstance<IDocumentManager>();
            // Opens the regular editor at the root path. By now the sub task normally has a
            // workspace, so Open would not show this dialog again.
            docManager.GetEditor(Subject, "");
        }

        private void Import_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.Filter = TrainingWorkspaceActions.TrainingWorkspaceFileFilter;
            dlg.FilterIndex = 1;

            // ShowDialog returns a nullable bool, so cancel and null both skip the import. The
            // window still closes.
            if (dlg.ShowDialog() == true)
            {
                Exception exception = null;
                using (Waiter.Wait(DeepLearning.IDE.Properties.Resources.ImportingWorkspace))
                {
                    try
                    {
                        // Opened read-only and disposed right after Add, so the file is not held
                        // open once the import ends.
                        using (var fs = new FileStream(dlg.FileName, FileMode.Open, FileAccess.Read))
                            Subject.TrainingDevice.Control.Workspaces.Add(Subject.WorkspaceName, fs);
                    }
                    catch (Exception exc)
                    {
                        exception = exc;
                    }
                }
                if (exception == null)
                    MessageBoxHelper.ShowInformation(dlg.FileName + DeepLearning.IDE.Properties.Resources.ImportedSuccessfully, DeepLearning.IDE.Properties.Resources.ImportSucceeded);
                else
                    MessageBoxHelper.ShowError(DeepLearning.IDE.Properties.Resources.ImportFailed + " " + exception.Message, DeepLearning.IDE.Properties.Resources.ImportFailed);
                // Runs after success or failure, but only when a file was chosen.
                GetEditor();
            }

            Close();

        }
    }


    [Export(typeof(ISequenceToolBarProvider))]
    public class DeepLearningSubTaskToolBarProvider : ISequenceToolBarProvider
    {
        private IDevEnvModeProvider _modeProvider;

        [ImportingConstructor]
        public DeepLearningSubTaskToolBarProvider(IDevEnvModeProvider modeProvider)
        {
            _modeProvider = modeProvider;
        }

        /// <summary>
        /// Returns null for sequences that are not deep learning sub tasks, and a toolbar bound to
        /// a new view model for those that are.
        /// </summary>
        public System.Windows.Controls.ToolBar GetToolBar(Cognex.Designer.Sequences.Internal.Sequence subject)
        {
            ToolBar retval = null;

            if (subject is DeepLearningSubTaskBase)
            {
                retval = new DeepLearningSubTaskToolBar(
                    new DeepLearningSubTaskToolBarViewModel(subject as DeepLearningSubTaskBase,
                        _modeProvider));
            }

            return retval;
        }
    }

    /// <summary>
    /// One implementation exported for both remote device types, since both are handled as
    /// IRemoteDevice.
    /// </summary>
    [Export(typeof(ITooltipProvider<RuntimeRemoteDevice>))]
    [Export(typeof(ITooltipProvider<TrainingRemoteDevice>))]
    public class RemoteDeviceTooltipProvider : ITooltipProvider<IRemoteDevice>
    {

        /// <summary>
        /// Builds one "label: value" line per field. The library and wrapper versions are left out
        /// when null or empty, and the status line is appended without a line break, so the text
        /// has no trailing newline.
        /// </summary>
        public string GetTooltip(IRemoteDevice nodeValue)
        {
            StringBuilder retval = new StringBuilder();
            retval.AppendLine(DeepLearning.IDE.Properties.Resources.Name + ": " + nodeValue.Name);
            retval.AppendLine(DeepLearning.IDE.Properties.Resources.Type + ": " + nodeValue.GetType().Name);
            if (!string.IsNullOrEmpty(nodeValue.LibraryVersion))
                retval.AppendLine(DeepLearning.IDE.Properties.Resources.LibraryVersion + ": " + nodeValue.LibraryVersion);
            if (!string.IsNullOrEmpty(nodeValue.WrapperVersion))
                retval.AppendLine(DeepLearning.IDE.Properties.Resources.WrapperVersion + ": " + nodeValue.WrapperVersion);
            retval.AppendLine(DeepLearning.IDE.Properties.Resources.ServerAddress + ": " + nodeValue.ServerAddress);
            retval.Append(DeepLearning.IDE.Properties.Resources.Status + ": " + nodeValue.Status);
            return retval.ToString();
        }

        public string GetTooltip(object nodeValue)
        {
            // Anything that is not an IRemoteDevice, null included, throws ArgumentException.
            IRemoteDevice device = nodeValue as IRemoteDevice;
            if (device == null)
                throw new ArgumentException("nodeValue");
            return GetTooltip(device);
        }
    }
}
