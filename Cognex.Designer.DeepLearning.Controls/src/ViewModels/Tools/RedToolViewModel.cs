/*
 * Specializes the tool view model for red tools. Once the base constructor has built the default
 * panels and items, it rejects a model whose training tool is not an IRedTool. It then cleans up
 * the default info item before replacing it with a red-specific one, and adds a supervised
 * indicator.
 */
using System;
using ViDi2;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.Tools
{
    using Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar;

    public class RedToolViewModel : DeepLearningToolViewModel
    {
        public RedToolViewModel(IDeepLearningBlockBase model)
            : base(model)
        {
            if (!(model.TrainingTool is ViDi2.Training.IRedTool))
            {
                throw new ArgumentException("model");
            }

            InfoItem.Cleanup();
            InfoItem = new StatusBarRedInfoViewModel(this);
            ToolSpecificItems.Add(new StatusBarSupervisedIndicatorViewModel(this, (ViDi2.Training.IRedTool)model.TrainingTool));
        }
    }
}
