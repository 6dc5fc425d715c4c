/*
 * These actions move a deep learning sub-task's training workspace to and from files: importing a
 * workspace archive, exporting it, or exporting a runtime workspace. Each dialog-driven action
 * shows a file dialog and does the work under an optional busy indicator. It catches any exception
 * and reports success or failure in a message box once the indicator is gone. Importing from a
 * stream rebuilds the sub-task. Extra streams and every block except the inputs and outputs blocks
 * are removed, and the device workspace is replaced with the one read from the stream. One block
 * per tool is then recreated through the recursive AddDlBlock, which places the blocks on a grid
 * and links them.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.ObjectModel;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.DeepLearning.Internal;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal.Blocks;
using Cognex.Designer.UI.Utils;
using Cognex.Diagnostics.Logging;
using Cognex.ServiceLocator;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Actions
{
    public static class TrainingWorkspaceActions
    {
        /// <summary>
        /// Width of one grid column in offset units; AddDlBlock multiplies its fractional grid X by
        /// this.
        /// </summary>
        private const int blockSizeX = 250;

        /// <summary>
        /// Height of one grid row in offset units; AddDlBlock scales its row values by this.
        /// </summary>
        private const int blockSizeY = 120;

        private static readonly ILogger Logger = LogManager.GetLogger("Cognex.Designer.DeepLearning.TrainingWorkspaceActions");

        public static readonly string TrainingWorkspaceFileFilter = Resources.ViDiWorkspaceArchive + " (*.vwsa)|*.vwsa";

        public static readonly string RuntimeWorkspaceFileFilter = Resources.ViDiRuntimeWorkspace + " (*.vrws)|*.vrws";

        /// <summary>
        /// Resolved on every access and may be null; a using statement accepts null, so the work
        /// then simply runs without a wait indicator.
        /// </summary>
        private static IBackgroundWaiter Waiter => Cognex.ServiceLocator.Locator.Current.GetInstanceOrDefault<IBackgroundWaiter>();

        public static void ImportWorkspace(DeepLearningSubTaskBase dlSubTask)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = TrainingWorkspaceFileFilter;
            openFileDialog.FilterIndex = 1;
            if (openFileDialog.ShowDialog() == true)
            {
                Exception exception = null;
                using (Waiter?.Wait(Resources.ImportingWorkspace))
                {
                    try
                    {
                        // The file is opened read-only and is closed as soon as the stream
                        // overload returns or throws.
                        using (FileStream s = new FileStream(openFileDialog.FileName, FileMode.Open, FileAccess.Read))
                        {
                            ImportWorkspace(dlSubTask, s);
                        }
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                        // The stream overload removes the device workspace before adding the
                        // imported one, so a failure can leave the name without a workspace; an
                        // empty one with the same name is added back only when it is really
                        // absent.
                        if (dlSubTask.TrainingWorkspace == null && !dlSubTask.TrainingDevice.Control.Workspaces.Names.Contains(dlSubTask.WorkspaceName))
                        {
                            dlSubTask.TrainingDevice.Control.Workspaces.Add(dlSubTask.WorkspaceName);
                        }
                    }
                }
                // The outcome is reported after the waiter is disposed, so the busy indicator is
                // closed before the message box appears.
                if (exception == null)
                {
                    MessageBoxHelper.ShowInformation(openFileDialog.FileName + Resources.ImportedSuccessfully, Resources.ImportSucceeded);
                }
                else
                {
                    MessageBoxHelper.ShowError(Resources.ImportFailed + " " + exception.Message, Resources.ImportFailed);
                }
            }
        }

        public static void ExportWorkspace(DeepLearningSubTaskBase dlSubTask)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = TrainingWorkspaceFileFilter;
            // Default file name is the sub-task name followed by the training archive extension.
            saveFileDialog.FileName = dlSubTask.Name + DeepLearningSubTaskBase.TrainingArchiveExtension;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                Exception exception = null;
                using (Waiter?.Wait(Resources.ExportingWorkspace))
                {
                    try
                    {
                        // The workspace's export stream is copied into the chosen file;
                        // FileMode.Create overwrites an existing file of that name.
                        using (Stream stream = dlSubTask.TrainingWorkspace.Export(true))
                        {
                            using (FileStream destination = new FileStream(saveFileDialog.FileName, FileMode.Create))
                            {
                                stream.CopyTo(destination);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                }
                if (exception == null)
                {
                    MessageBoxHelper.ShowInformation(saveFileDialog.FileName + Resources.WorkspaceArchiveCorrectlyExported, Resources.WorkspaceArchiveExportSucceeded);
                }
                else
                {
                    MessageBoxHelper.ShowError(Resources.WorkspaceArchiveExportFailed + " " + exception.Message, Resources.WorkspaceArchiveExportFailed);
                }
            }
        }

        public static void ExportRuntimeWorkspace(DeepLearningSubTaskBase dlSubTask)
        {
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = RuntimeWorkspaceFileFilter;
            // Default file name is the sub-task name followed by the runtime workspace extension.
            saveFileDialog.FileName = dlSubTask.Name + DeepLearningSubTaskBase.RuntimeWorkspaceExtension;
            saveFileDialog.FilterIndex = 1;
            saveFileDialog.RestoreDirectory = true;
            if (saveFileDialog.ShowDialog() == true)
            {
                Exception exception = null;
                using (Waiter?.Wait(Resources.ExportingRuntimeWorkspace))
                {
                    try
                    {
                        // Same pattern as the archive export, but the source is the runtime
                        // workspace stream.
                        using (Stream stream = dlSubTask.TrainingWorkspace.ExportRuntimeWorkspace())
                        {
                            using (FileStream destination = new FileStream(saveFileDialog.FileName, FileMode.Create))
                            {
                                stream.CopyTo(destination);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                }
                if (exception == null)
                {
                    MessageBoxHelper.ShowInformation(saveFileDialog.FileName + Resources.RuntimeWorkspaceCorrectlyExported, Resources.RuntimeWorkspaceExportSucceeded);
                }
                else
                {
                    MessageBoxHelper.ShowError(Resources.RuntimeWorkspaceExportFailed + " " + exception.Message, Resources.RuntimeWorkspaceExportFailed);
                }
            }
        }

        /// <summary>
        /// Rebuilds the sub-task from an archive stream: the existing structure is cleared first,
        /// then the device workspace is replaced and its tools become blocks. Exceptions from the
        /// device calls propagate to the caller.
        /// </summary>
        public static void ImportWorkspace(DeepLearningSubTaskBase dlSubTask, Stream fs)
        {
            // Streams are removed until only one is left; with one or none the loop does nothing.
            while (dlSubTask.Workspace.Streams.Count > 1)
            {
                dlSubTask.RemoveStream();
            }
            // The query is lazy, so Count and First re-evaluate the current children after each
            // removal, and the loop ends once only the inputs and outputs blocks remain.
            IEnumerable<IProjectComponent> blocksToRemove = from c in dlSubTask.ChildComponents
                                                            where c != dlSubTask.GetInputsBlock() && c != dlSubTask.GetOutputsBlock()
                                                            select c;
            while (blocksToRemove.Count() > 0)
            {
                dlSubTask.RemoveChild(blocksToRemove.First());
            }
            dlSubTask.SerializedStreamsData.Clear();
            // Every new block offset is computed relative to the inputs block, so it is reset to
            // the origin first.
            dlSubTask.GetInputsBlock().OffsetX = 0.0;
            dlSubTask.GetInputsBlock().OffsetY = 0.0;
            try
            {
                // A failure while disposing the sample is only logged so the import can continue.
                dlSubTask.Sample?.Dispose();
            }
            catch (ViDi2.Exception ex)
            {
                Logger.Error(ex.Message);
            }
            // Remove then Add under the same name replaces the device workspace with the one read
            // from the stream; if Add throws, the old workspace is already gone.
            dlSubTask.TrainingDevice.Control.Workspaces.Remove(dlSubTask.WorkspaceName);
            IWorkspace workspace = dlSubTask.TrainingDevice.Control.Workspaces.Add(dlSubTask.WorkspaceName, fs);
            foreach (IStream stream in workspace.Streams)
            {
                // The current stream name is set before that stream's tools are turned into
                // blocks.
                dlSubTask.StreamName = stream.Name;
                Point lastPosition = new Point(0.0, 0.0);
                foreach (ITool tool in stream.Tools)
                {
                    // The first root tool sits at grid (0, 0); each later root starts one row
                    // below and 0.2 columns right of the position returned for the previous
                    // subtree. For leaf roots A and B, A is at (0, 0) and B at (0.2, 1).
                    lastPosition = AddDlBlock(dlSubTask, tool, null, lastPosition.X + ((tool != stream.Tools.First()) ? 0.2 : 0.0), lastPosition.Y + ((tool == stream.Tools.First()) ? 0 : 1));
                }
                // Re-arranging runs only when at least one block other than the inputs and outputs
                // blocks exists.
                if (dlSubTask.ChildComponents.Where(b => !(b is SubTaskInOutBlock)).Count() > 0)
                {
                    dlSubTask.ReArrange();
                }
            }
            // After all streams are rebuilt, the first stream becomes the current one.
            dlSubTask.StreamName = workspace.Streams.Names.First();
            dlSubTask.ResetStreamEditor();
            IDocumentManager documentManager = Cognex.ServiceLocator.Locator.Current.GetInstanceOrDefault<IDocumentManager>();
            // The database editor for this sub-task is closed, since the workspace behind it was
            // replaced.
            documentManager?.CloseEditor(dlSubTask, DeepLearningBlockDocumentProvider.DatabasePath);
        }

        /// <summary>
        /// Creates the block for one tool, links it, recurses into the tool's children and returns
        /// the grid position of the last block placed in this subtree, so the caller can place the
        /// next sibling below it.
        /// </summary>
        private static Point AddDlBlock(DeepLearningSubTaskBase dlSubTask, ITool tool, DeepLearningBlockBase parent, double x, double y)
        {
            DeepLearningBlockBase block = dlSubTask.CreateBlock(tool.Type);
            block.Name = tool.Name;
            // Only blocks with a parent tool get a marking input.
            block.ShowMarkingInput = parent != null;
            // x and y are grid units; blockSizeX and blockSizeY scale them to the block width and height.
            block.OffsetX = dlSubTask.GetInputsBlock().OffsetX + x * blockSizeX;
            dlSubTask.AddChild(block);
            if (parent != null)
            {
                // Child blocks are fed from the parent's marking output; root blocks take the
                // image from the inputs block.
                dlSubTask.AddLink(parent, DeepLearningBlockBase.MarkingOutputPinName, block, DeepLearningBlockBase.MarkingInputPinName, verifyOnly: false);
            }
            else
            {
                dlSubTask.AddLink(dlSubTask.GetInputsBlock(), DeepLearningSubTaskBase.ImagePinName, block, DeepLearningBlockBase.ImagePinName, verifyOnly: false);
            }
            Point result = new Point(x, y);
            foreach (ITool child in tool.Children)
            {
                // The first child goes one column right on the parent's row; each later child goes
                // 0.2 columns right and one row below the previous subtree's last position. Leaf
                // children C1 and C2 of a tool at (0, 0) land at (1, 0) and (1.2, 1).
                result = AddDlBlock(dlSubTask, child, block, result.X + ((child != tool.Children.First()) ? 0.2 : 1.0), result.Y + ((child == tool.Children.First()) ? 0 : 1));
            }
            // The vertical offset is set only after the children are placed, halfway between the
            // block's own row and its last descendant's row. With y = 0 and result.Y = 1 this is
            // (0 + 1) × 120 / 2 = 60 below the inputs block. A leaf gets y × 120.
            block.OffsetY = dlSubTask.GetInputsBlock().OffsetY + (y + result.Y) * blockSizeY / 2.0;
            return result;
        }
    }
}
