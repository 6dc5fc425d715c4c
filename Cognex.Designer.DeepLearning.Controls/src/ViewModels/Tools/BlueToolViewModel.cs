using System;
using ViDi2;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.Tools
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar;

    /// <summary>
    /// Throws ArgumentException after the base constructor has already built the view models if the
    /// training tool is not a blue tool.
    /// </summary>
    public class BlueToolViewModel : DeepLearningToolViewModel
    {
        public BlueToolViewModel(IDeepLearningBlockBase model)
            : base(model)
        {
            if (!(model.TrainingTool is ViDi2.Training.IBlueTool blueTool))
            {
                throw new ArgumentException("model");
            }

            InfoItem.Cleanup();
            InfoItem = new StatusBarBlueInfoViewModel(this);
            ToolSpecificItems.Add(new StatusBarFeaturesIndicatorViewModel(this, blueTool));
        }
    }
}
