/*
 * Shows or hides a supervised-mode indicator for the red tool. The constructor sets the visibility
 * once and then subscribes to the tool's parameters Changed event. Each change recomputes the
 * visibility through ToolInfo, and Cleanup removes the handler.
 */
using System.Windows.Controls;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

    /// <summary>
    /// Follows the red tool's parameters, not its database, because supervised mode is a parameter
    /// setting.
    /// </summary>
    public class StatusBarSupervisedIndicatorViewModel : ToolStatusBarItemViewModel
    {
        private readonly IRedTool _redTool;

        public StatusBarSupervisedIndicatorViewModel(DeepLearningToolViewModel parent, IRedTool redTool)
            : base(parent)
        {
            if (redTool == null)
            {
                throw new System.ArgumentException("redTool");
            }

            _redTool = redTool;

            ToolTip = Properties.Resources.SupervisedMode;
            Icon = Icons["Supervised"] as Canvas;

            // Visibility is set before subscribing, so it is correct even if no parameter ever
            // changes.
            UpdateSupervisedIndicator();

            _redTool.Parameters.Changed += ParametersOnChanged;
        }

        public override void Cleanup()
        {
            // While the handler is attached, the parameters object keeps this item reachable; the
            // null checks let Cleanup run when no parameters are present.
            if (_redTool?.Parameters != null)
            {
                _redTool.Parameters.Changed -= ParametersOnChanged;
            }
        }

        /// <summary>
        /// Any parameter change causes a refresh, whatever its name.
        /// </summary>
        private void ParametersOnChanged(string name)
        {
            UpdateSupervisedIndicator();
        }

        private void UpdateSupervisedIndicator()
        {
            // The supervised-mode decision is left to ToolInfo; this item only maps the result to
            // IsVisible.
            IsVisible = ToolInfo.GetIsInSupervisedMode(_redTool);
        }
    }
}
