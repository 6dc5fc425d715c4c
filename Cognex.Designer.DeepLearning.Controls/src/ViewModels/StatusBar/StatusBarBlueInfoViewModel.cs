/*
 * Status-bar view model for a tool that must implement IBlueTool; its tool-specific text reports
 * how many distinct features the tool info source counts for that tool.
 */
using System;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    public sealed class StatusBarBlueInfoViewModel : StatusBarInfoBaseViewModel
    {
        private readonly IBlueTool _blueTool;

        public StatusBarBlueInfoViewModel(DeepLearningToolViewModel parent, IGetToolInfo toolInfo)
            : base(parent, parent?.Tool?.Database, toolInfo)
        {
            // This check runs after the base constructor, which has already received the possibly
            // null database; a null parent or a non-IBlueTool tool throws here.
            _blueTool = parent?.Tool as IBlueTool ?? throw new ArgumentException(nameof(parent));

            // The tool field must be set before this call because UpdateToolSpecificStatus reads
            // it; the tooltip is refreshed afterwards.
            UpdateToolSpecificStatus();
            UpdateToolTip();
        }

        /// <summary>
        /// Overload that supplies a new DefaultToolInfoService as the info source.
        /// </summary>
        public StatusBarBlueInfoViewModel(DeepLearningToolViewModel parent)
            : this(parent, new DefaultToolInfoService())
        {
        }

        protected override void UpdateToolSpecificStatus()
        {
            // The distinct feature count fills the format placeholder, e.g. a count of 3 is
            // inserted into _0FeaturesDefined.
            ToolSpecificStatus = string.Format(Properties.Resources._0FeaturesDefined, ToolInfo.GetNumberOfDistinctFeatures(_blueTool));
        }
    }
}
