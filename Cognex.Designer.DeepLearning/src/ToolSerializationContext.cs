/*
 * Captures what is needed to rebuild a deep learning tool block when it is exported in a template
 * or copied: the exported training tool and its region of interest as bytes, the training stream
 * id, the block name, and the CopyGuid of an upstream deep learning block. Each constructor resets
 * defaults, fills these from the block when it has a training tool, then sets NeedsROIRestored
 * when the upstream link or block is also part of the export or copy. A block without a training
 * tool leaves every field at its default.
 */
using System;
using Cognex.Designer.Core;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal;
using ViDi2;
using System.Linq;
using System.Collections.Generic;
using ViDi2.Training.UI;

namespace Cognex.Designer.DeepLearning
{
    public class ToolSerializationContext
    {
        [Saved]
        public byte[] SerializedTool { get; set; }
        [Saved]
        public byte[] SerializedROI { get; set; }
        [Saved]
        public bool NeedsROIRestored { get; set; } = false;
        [Saved]
        public Guid ParentToolGUID { get; set; } = Guid.Empty;
        [Saved]
        public Guid StreamUuid { get; set; } = Guid.Empty;
        [Saved]
        public string Name { get; set; } = null;

        public ToolSerializationContext()
        {
            SerializedTool = null;
            SerializedROI = null;
            NeedsROIRestored = false;
            StreamUuid = Guid.Empty;
            Name = null;
            ParentToolGUID = Guid.Empty;
        }
        public ToolSerializationContext(DeepLearningBlockBase toolBlock, ExportContext context) : this()
        {
            InitializeContext(toolBlock);
            DetermineIfTemplatedBlockNeedsROIRestored(toolBlock, context);
        }
        public ToolSerializationContext(DeepLearningBlockBase toolBlock, IEnumerable<IBlock> copiedBlocks) : this()
        {
            InitializeContext(toolBlock);
            DetermineIfCopiedBlockNeedsROIRestored(toolBlock, copiedBlocks);
        }
        private void InitializeContext(DeepLearningBlockBase toolBlock)
        {
            if (toolBlock.TrainingTool != null)
            {
                this.SerializedTool = toolBlock.TrainingTool.Export().ToArray();
                this.SerializedROI = toolBlock.TrainingTool.RegionOfInterest.Export().ToArray();
                this.StreamUuid = toolBlock.TrainingStream.Uuid;
                this.Name = toolBlock.Name;
                // Guid.Empty when there is no upstream block or it is not a DeepLearningBlockBase.
                this.ParentToolGUID = (toolBlock.GetUpstreamBlock() as DeepLearningBlockBase) != null
                    ? (toolBlock.GetUpstreamBlock() as DeepLearningBlockBase).CopyGuid
                    : Guid.Empty;
            }
        }
        private void DetermineIfTemplatedBlockNeedsROIRestored(DeepLearningBlockBase toolBlock, ExportContext context)
        {
            if (toolBlock.TrainingTool != null)
            {
                // Searches the sub-task's exported participants for a link from the upstream block
                // to this block; if only this block was exported, no such link is in the set and
                // NeedsROIRestored stays false.
                var upstreamLinks = from participant in GetCurrentTemplateParticipants(toolBlock.ParentSubTask, context)
                                    let link = participant as SequenceLink
                                    where (link != null && link.Source == toolBlock.GetUpstreamBlock() && link.Destination == toolBlock)
                                    select link;
                this.NeedsROIRestored = upstreamLinks.Any();
            }
        }
        private void DetermineIfCopiedBlockNeedsROIRestored(DeepLearningBlockBase toolBlock, IEnumerable<IBlock> copiedBlocks)
        {
            if (toolBlock.TrainingTool != null)
            {
                // Compared by reference; copying a block without its upstream block leaves
                // NeedsROIRestored false.
                this.NeedsROIRestored = copiedBlocks.Any(block => block == toolBlock.GetUpstreamBlock());
            }
        }
        /// <summary>
        /// Keeps only children that are IExportable and listed in context.Exportables; any other
        /// child is dropped.
        /// </summary>
        public static IEnumerable<IProjectComponent> GetCurrentTemplateParticipants(IProjectComponentContainer container, ExportContext context)
        {
            return from child in container.ChildComponents
                   let exportable = child as IExportable
                   where (exportable != null && context.Exportables.Contains(exportable))
                   select child;
        }
    }
}
