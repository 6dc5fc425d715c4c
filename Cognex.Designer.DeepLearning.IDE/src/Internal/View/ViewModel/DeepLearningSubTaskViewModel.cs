/*
 * Block view model for DeepLearningSubTaskBase, exported as a shared block view model. It draws
 * the sub task block with a light gray background and exposes a mode switcher bound to the sub
 * task.
 */
using System.Windows.Media;
using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;
using Cognex.Designer.DeepLearning;
using System.Composition;
using Cognex.Designer.Sequences.Internal.Blocks;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
  [ExportAsBlockViewModel(typeof(IBlockViewModel), typeof(DeepLearningSubTaskViewModel), typeof(DeepLearningSubTaskBase))]
  [Shared]
  public class DeepLearningSubTaskViewModel : SubTaskBlockViewModel
  {
    /// <summary>
    /// Passes a null model, and ModeSwitcher stays null on this path.
    /// </summary>
    public DeepLearningSubTaskViewModel() : base(null)
    {
    }

    /// <param name="model"></param>
    public DeepLearningSubTaskViewModel(DeepLearningSubTaskBase model) : base(model)
    {
            ModeSwitcher = new ModeSwitcherViewModel(model);
    }

        public override Color BackgroundColor
        {
          get { return Colors.LightGray; }
        }

        public ModeSwitcherViewModel ModeSwitcher { get; }
    }
}
