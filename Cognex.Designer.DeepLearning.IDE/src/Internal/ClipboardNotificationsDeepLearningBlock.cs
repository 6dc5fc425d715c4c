using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.IDE.Internal.Actions;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System;
using Cognex.Designer.Core;

namespace Cognex.Designer.DeepLearning.IDE.Internal
{
    /// <summary>
    /// ISP-2560 Copy and Paste of blocks need a special handling for the DL tools. The tool needs to be uncoupled from
    /// the TrainingStream and they need to be coupled with their new stream when they are pasted.
    /// </summary>
    [Export(typeof(IClipboardNotifications))]
    [Shared]
    internal class ClipboardNotificationsDeepLearningBlock : IClipboardNotifications
    {
        /// <summary>
        /// Keyed by the CopyGuid assigned in Copying/Cutting. Filled by Copied/Cut and read by
        /// Pasted, so a paste always uses the last copy or cut. A block whose CopyGuid is missing
        /// here makes Pasted throw.
        /// </summary>
        Dictionary<Guid, ToolSerializationContext> clipboardTools = new Dictionary<Guid, ToolSerializationContext>();
        /// <summary>
        /// Set by Copied and Cut. Only a copy into the same training stream may clone the live
        /// tool; a cut always imports the serialized state.
        /// </summary>
        private bool isCopy = true;

        public void Copied(IEnumerable<IBlock> blocks)
        {
            isCopy = true;
            FillClipboard(blocks);
        }

        /// <summary>
        /// A fresh Guid is assigned before the copy so that each copied block can be found again in
        /// the pasted set.
        /// </summary>
        public void Copying(IEnumerable<IBlock> blocks)
        {
            FillBlocksGuid(blocks);
        }

        public void Cut(IEnumerable<IBlock> blocks)
        {
            isCopy = false;
            FillClipboard(blocks);
        }

        public void Cutting(IEnumerable<IBlock> blocks)
        {
            FillBlocksGuid(blocks);
        }

        public void Pasted(IEnumerable<IBlock> blocks)
        {
            IEnumerable<DeepLearningBlockBase> deeplearningBlocks = blocks.OfType<DeepLearningBlockBase>();

            foreach (var dlBlock in deeplearningBlocks)
            {
                // The blocks are enumerated twice. All tools must exist before the second pass can
                // reattach parents among them.
                var ctx = clipboardTools[dlBlock.CopyGuid];

                // ISP-4604: Only do a "ClonedTool"-Paste if we really have a copy, otherwise paste from the exported tool
                if (ctx.StreamUuid == dlBlock.TrainingStream.Uuid && isCopy)
                {
                    // If we are in the same project, detach the children, remove the block's tool and clone the original tool under the block's name.
                    foreach (var subtool in dlBlock.TrainingTool.Children)
                        subtool.Move(null);

                    // A tool with a parent is registered in its parent's children, not in the
                    // stream's tool list, so the removal must target the right collection.
                    if (dlBlock.TrainingTool.Parent != null)
                    {
                        dlBlock.TrainingTool.Parent.Children.Remove(dlBlock.Name);
                    }
                    else
                    {
                        dlBlock.TrainingStream.Tools.Remove(dlBlock.Name);
                    }

                    // The clone takes the block's name, which was freed by the removal above.
                    dlBlock.TrainingStream.Tools[ctx.Name].Clone(dlBlock.Name);
                }
                else
                {
                    // If we are in a different project use the stored state to create a new tool.
                    using (var stm = new MemoryStream(ctx.SerializedTool))
                        dlBlock.TrainingTool.Import(stm);
                }
            }

            // Determine the Parent-GUID and ROI from the other pasted blocks.
            foreach (var dlBlock in deeplearningBlocks)
            {
                var ctx = clipboardTools[dlBlock.CopyGuid];
                // The parent is only looked up among blocks pasted together. A parent left out of
                // the paste yields null and moves the tool to the top level. SingleOrDefault
                // throws if two pasted blocks share a CopyGuid.
                dlBlock.TrainingTool.Move(deeplearningBlocks.SingleOrDefault(b => b.CopyGuid == ctx.ParentToolGUID)?.TrainingTool);

                // Reuse original ROI for newly created tool
                if (ctx.NeedsROIRestored)
                {
                    using (var stm = new MemoryStream(ctx.SerializedROI))
                        dlBlock.TrainingTool.RegionOfInterest.Import(stm);
                }
            }
        }

        public void Pasting(IEnumerable<ProjectContent> projectComponents) { }

        private void FillClipboard(IEnumerable<IBlock> blocks)
        {
            // Cleared first, because Add would throw on a Guid kept from an earlier copy.
            clipboardTools.Clear();
            var copiedBlocks = blocks.ToList();
            copiedBlocks
                .OfType<DeepLearningBlockBase>()
                .ToList()
                .ForEach(b => clipboardTools.Add(b.CopyGuid, new ToolSerializationContext(b, copiedBlocks)));
        }

        private void FillBlocksGuid(IEnumerable<IBlock> blocks)
        {
            blocks
                .OfType<DeepLearningBlockBase>()
                .ToList()
                .ForEach(b => b.CopyGuid = Guid.NewGuid());
        }
    }
}
