/*
 * Drives the IDE view models and editors for a deep-learning sub task inside an IdeSession. The
 * toolbar and the mode switcher write the sub task's mode, and their commands are disabled while
 * the environment is in Test mode. The mode type editor and the GPU list offer only some of the
 * possible values. For the runtime-block editor, the engine's open-file dialog and error box are
 * replaced by the two nested classes. Opening the block's document then reads a path set by the
 * test and collects refusals in a list instead of showing any window.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel;
using Cognex.Designer.DeepLearning.VisionPro;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.TypeEditors.Internal;
using ViDi2.UI;
using Xunit;
using EngineLocator = ViDi2.Common.Utilities.ServiceLocator;

namespace DeepLearning.Tests
{
    public class IdeEditorTests
    {
        [Fact]
        public void ToolbarModeSwitcherAndEditorsFollowTheSubTask()
        {
            using (var ide = new IdeSession())
            {
                var subTask = ide.Host.AddSubTask();
                var toolbar = new DeepLearningSubTaskToolBarViewModel(subTask, ide.Ide.Modes);
                // Invalid is not offered as a toolbar choice.
                Assert.DoesNotContain(DeepLearningMode.Invalid, toolbar.Modes);
                toolbar.SelectedMode = DeepLearningMode.Record;
                Assert.Equal(DeepLearningMode.Record, subTask.Mode);
                Assert.True(toolbar.CanConfigureRecords);

                var switcher = new ModeSwitcherViewModel(subTask);
                ide.Ide.Modes.Mode = DevEnvMode.Test;
                // In Test mode neither the configure-records command nor the mode-change command
                // can run.
                Assert.False(toolbar.ConfigureRecordsCmd.CanExecute(null) || switcher.ChangeModeCommand.CanExecute(null));
                ide.Ide.Modes.Mode = DevEnvMode.Program;
                // Tweaking comes next, but only the sub task itself enters it.
                switcher.ChangeModeCommand.Execute(null);
                Assert.Equal(DeepLearningMode.Train, subTask.Mode);

                // The DLMode type editor lists its items without Remote.
                var modes = (IEnumerable<DeepLearningMode>)((EnumEditor)ide.Ide.TypeEditor("DLMode", subTask.Mode, typeof(DeepLearningMode))).Items;
                Assert.DoesNotContain(DeepLearningMode.Remote, modes);

                var gpus = new GpuListViewModel();
                // "All" selects the all-GPU entry and "CPU" the no-GPU entry; here the list holds
                // just those two entries.
                gpus.InitializeGpus(subTask, "All");
                Assert.Equal(new[] { ViDi2.Helper.AllGPU, ViDi2.Helper.NoGPU }, gpus.Gpus.Select(g => g.Name));
                Assert.Equal(ViDi2.Helper.AllGPU, gpus.SelectedGpus);
                gpus.InitializeGpus(subTask, "CPU");
                Assert.Equal(ViDi2.Helper.NoGPU, gpus.SelectedGpus);
            }
        }

        [Fact]
        public void RuntimeBlockEditorUploadsTheChosenFileAndShowsRefusals()
        {
            using (var ide = new IdeSession())
            {
                var subTask = RuntimeBlockTests.TrainedSubTask(ide.Host);
                subTask.UpdateRuntimeWorkspace();
                var single = Path.Combine(ide.Host.Folder, "Single.vrws");
                // Copies the one-stream export aside before CloneStream adds a second stream, so
                // the next export at RuntimeWorkspacePath holds two streams.
                File.Copy(subTask.RuntimeWorkspacePath, single);
                subTask.CloneStream();
                subTask.UpdateRuntimeWorkspace();
                var block = ide.Host.App.AddBlock(new DeepLearningVisionProRuntimeBlock(), "Runtime");
                var dialog = new ChosenFile { FileName = single };
                var errors = new ShownErrors();
                // The engine locator hands these same instances to the editor whenever it asks, so
                // the test can change FileName between openings.
                EngineLocator.Instance.Register<IOpenFileDialog>(() => dialog);
                EngineLocator.Instance.Register<IErrorMessageBoxService>(() => errors);

                // Opening the document uploads the chosen file; the display name is that file's
                // name without its extension.
                ide.Ide.Documents.Open(block);
                Assert.Equal("Single", block.WorkspaceDisplayName);
                Assert.Empty(errors);

                // The two-stream file is refused: exactly one error is shown, and the block keeps
                // the workspace it had.
                dialog.FileName = subTask.RuntimeWorkspacePath;
                ide.Ide.Documents.Open(block);
                Assert.Equal(Cognex.Designer.DeepLearning.Properties.Resources.OnlyWorkspacesWithASingleStreamAreSupported, errors.Single());
                Assert.Equal("Single", block.WorkspaceDisplayName);
            }
        }

        [Fact]
        public void ContextMenuFollowsTheWorkspaceAndTheMode()
        {
            using (var ide = new IdeSession())
            {
                var subTask = ide.Host.AddSubTask();
                TestHost.AddBlock<DeepLearningVisionProGreenBlock>(subTask, "Untrained");
                var menu = ide.Ide.ContextMenu(subTask);
                // With a workspace but no trained tool, import, export, database editing and
                // record viewing are enabled, while runtime export is not.
                Assert.True(menu["ImportWorkspace"] && menu["ExportWorkspace"] && menu["EditDatabase"] && menu["ViewRecords"]);
                Assert.False(menu["ExportRuntimeWorkspace"]);
                Assert.True(ide.Ide.Documents.CanEdit(subTask, "Database") && ide.Ide.Documents.CanEdit(subTask.GetBlockByName("Untrained"), ""));

                ide.Ide.Documents.GetEditor(subTask);
                // After the editor is open, switching to Test mode removes the workspace import
                // and export entries and disables database editing.
                ide.Ide.Modes.Mode = DevEnvMode.Test;
                menu = ide.Ide.ContextMenu(subTask);
                Assert.False(menu.ContainsKey("ImportWorkspace") || menu.ContainsKey("ExportWorkspace"));
                Assert.False(menu["EditDatabase"]);
            }
        }

        /// <summary>
        /// Reports OK without showing a window, so the caller goes on to read FileName as the test
        /// set it.
        /// </summary>
        private class ChosenFile : IOpenFileDialog
        {
            public string Filter { get; set; }
            public string FileName { get; set; }
            public System.Windows.Forms.DialogResult ShowDialog() => System.Windows.Forms.DialogResult.OK;
        }

        /// <summary>
        /// Keeps each shown message in the list and drops the caption.
        /// </summary>
        private class ShownErrors : List<string>, IErrorMessageBoxService
        {
            public void Show(string message, string caption) => Add(message);
        }
    }
}
