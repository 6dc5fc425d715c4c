/*
 * Status-bar view model for an IBlueTool used for reading; instead of a count, its tool-specific
 * text labels the tool as pretrained or user-trained.
 */
using System;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    public sealed class StatusBarBlueReadInfoViewModel : StatusBarInfoBaseViewModel
    {
        private readonly IBlueTool _ocrTool;

        public StatusBarBlueReadInfoViewModel(DeepLearningToolViewModel parent, IGetToolInfo toolInfo)
            : base(parent, parent?.Tool?.Database, toolInfo)
        {
            // The base constructor runs first with a possibly null database; only here is a null
            // parent, or a tool that is not IBlueTool, rejected with an ArgumentException.
            _ocrTool = parent?.Tool as IBlueTool ?? throw new ArgumentException(nameof(parent));

            // UpdateToolSpecificStatus depends on _ocrTool, so the field must be assigned before
            // it runs; the tooltip update comes last.
            UpdateToolSpecificStatus();
            UpdateToolTip();
        }

        /// <summary>
        /// Overload that uses a new DefaultToolInfoService.
        /// </summary>
        public StatusBarBlueReadInfoViewModel(DeepLearningToolViewModel parent)
            : this(parent, new DefaultToolInfoService())
        {
        }

        protected override void UpdateToolSpecificStatus()
        {
            // The current Status goes in with the tool, so the label can change when the status
            // changes; true picks Pretrained, false Usertrained.
            ToolSpecificStatus = ToolInfo.GetPretrainedStatus(_ocrTool, Status)
                ? Properties.Resources.Pretrained
                : Properties.Resources.Usertrained;
        }
    }
}
