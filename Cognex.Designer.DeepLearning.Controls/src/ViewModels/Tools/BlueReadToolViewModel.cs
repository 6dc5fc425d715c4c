using System;
using ViDi2;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.Tools
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar;

    /// <summary>
    /// Throws ArgumentException after the base constructor has already built the view models if the
    /// training tool is not a blue tool; the read tool is one.
    /// </summary>
    public class BlueReadToolViewModel : DeepLearningToolViewModel
    {
        public BlueReadToolViewModel(IDeepLearningBlockBase model)
            : base(model)
        {
            if (!(model.TrainingTool is ViDi2.Training.IBlueTool ocrTool))
            {
                throw new ArgumentException("model");
            }

            InfoItem.Cleanup();
            InfoItem = new StatusBarBlueReadInfoViewModel(this);
            ToolSpecificItems.Add(new StatusBarPreTrainedIndicatorViewModel(this, ocrTool));
            ToolSpecificItems.Add(new StatusBarCantTrainIndicatorViewModel(this, ocrTool));
            ToolSpecificItems.Add(new StatusBarCharactersIndicatorViewModel(this, ocrTool));
        }
    }
}
