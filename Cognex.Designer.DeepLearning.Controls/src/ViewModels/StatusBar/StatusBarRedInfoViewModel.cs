/*
 * Shows a status-bar entry for an IRedTool whose tool-specific status reads Supervised or
 * Unsupervised, as decided by the IGetToolInfo service. The constructor subscribes to the tool's
 * parameter Changed event and fills status and tooltip at once; Cleanup removes that subscription.
 */
using System;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    public sealed class StatusBarRedInfoViewModel : StatusBarInfoBaseViewModel
    {
        private readonly IRedTool _redTool;

        public StatusBarRedInfoViewModel(DeepLearningToolViewModel parent, IGetToolInfo toolInfo)
            : base(parent, parent?.Tool?.Database, toolInfo)
        {
            // The base constructor has already run when this throws, which happens when parent or
            // its Tool is null or the tool is not an IRedTool.
            _redTool = parent?.Tool as IRedTool ?? throw new ArgumentException(nameof(parent));

            // Only this tool kind re-reads its status when parameters change.
            _redTool.Parameters.Changed += ParametersOnChanged;

            UpdateToolSpecificStatus();
            UpdateToolTip();
        }

        /// <summary>
        /// Uses DefaultToolInfoService when no tool-info service is supplied.
        /// </summary>
        public StatusBarRedInfoViewModel(DeepLearningToolViewModel parent)
            : this(parent, new DefaultToolInfoService())
        {
        }

        public override void Cleanup()
        {
            base.Cleanup();

            if (_redTool?.Parameters != null)
            {
                // Unsubscribing keeps the parameters object from calling back into this view model
                // after cleanup.
                _redTool.Parameters.Changed -= ParametersOnChanged;
            }
        }

        /// <summary>
        /// The changed parameter's name is ignored; any change refreshes both status and tooltip.
        /// </summary>
        private void ParametersOnChanged(string name)
        {
            UpdateToolSpecificStatus();
            UpdateToolTip();
        }

        protected override void UpdateToolSpecificStatus()
        {
            // Status is recomputed from the tool on each call rather than cached.
            ToolSpecificStatus = ToolInfo.GetIsInSupervisedMode(_redTool) ? Properties.Resources.Supervised : Properties.Resources.Unsupervised;
        }
    }
}
