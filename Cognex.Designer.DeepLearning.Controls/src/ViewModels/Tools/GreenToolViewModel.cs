/*
 * Specializes the tool view model for green tools. After the base constructor has run, it rejects
 * a model whose training tool is not an IGreenTool. It then cleans up the default info item,
 * replaces it with a green-specific one, and adds a distinct-tags indicator.
 */
using System;
using ViDi2;
using ViDi2.UI;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.Tools
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar;

    public class GreenToolViewModel : DeepLearningToolViewModel
    {
        public GreenToolViewModel(IDeepLearningBlockBase model)
            : base(model)
        {
            if (!(model.TrainingTool is ViDi2.Training.IGreenTool))
            {
                throw new ArgumentException("model");
            }

            InfoItem.Cleanup();
            InfoItem = new StatusBarGreenInfoViewModel(this);
            ToolSpecificItems.Add(new StatusBarTagsIndicatorViewModel(this, (ViDi2.Training.IGreenTool)model.TrainingTool));
        }
    }
}
