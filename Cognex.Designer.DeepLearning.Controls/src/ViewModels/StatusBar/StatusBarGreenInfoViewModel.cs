/*
 * Status-bar view model for a tool that must implement IGreenTool; its tool-specific text reports
 * the number of distinct tags, shown as classes.
 */
using System;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    public sealed class StatusBarGreenInfoViewModel : StatusBarInfoBaseViewModel
    {
        private readonly IGreenTool _greenTool;

        public StatusBarGreenInfoViewModel(DeepLearningToolViewModel parent, IGetToolInfo toolInfo)
            : base(parent, parent?.Tool?.Database, toolInfo)
        {
            // The base constructor has already run with a possibly null database; a null parent or
            // a non-IGreenTool tool throws only at this point.
            _greenTool = parent?.Tool as IGreenTool ?? throw new ArgumentException(nameof(parent));

            // _greenTool must be set before this call reads it; the tooltip is refreshed after the
            // status text.
            UpdateToolSpecificStatus();
            UpdateToolTip();
        }

        /// <summary>
        /// Overload that falls back to a new DefaultToolInfoService.
        /// </summary>
        public StatusBarGreenInfoViewModel(DeepLearningToolViewModel parent)
            : this(parent, new DefaultToolInfoService())
        {
        }

        protected override void UpdateToolSpecificStatus()
        {
            // Distinct tags are counted as classes, e.g. 4 tags put 4 into the _0ClassesDefined
            // format string.
            ToolSpecificStatus = string.Format(Properties.Resources._0ClassesDefined, ToolInfo.GetNumberOfDistinctTags(_greenTool));
        }
    }
}
