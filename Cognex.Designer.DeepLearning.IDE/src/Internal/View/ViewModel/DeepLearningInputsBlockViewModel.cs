/*
 * Block view model for DeepLearningInputsBlock, exported through System.Composition as a shared
 * block view model, which exposes a mode switcher for the block's parent sub task.
 */
using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;
using System.Composition;


namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
  [ExportAsBlockViewModel(typeof(IBlockViewModel), typeof(DeepLearningInputsBlockViewModel), typeof(DeepLearningInputsBlock))]
  [Shared]
  class DeepLearningInputsBlockViewModel : BlockViewModel<DeepLearningInputsBlock>
  {
    public DeepLearningInputsBlockViewModel() : base(null)
    {
    }

    /// <param name="model"></param>
    public DeepLearningInputsBlockViewModel(DeepLearningInputsBlock model) : base(model)
    {
      // The explicit cast throws InvalidCastException if Parent is not a DeepLearningSubTaskBase,
      // and a null Parent passes through as a null model.
      ModeSwitcher = new ModeSwitcherViewModel((DeepLearningSubTaskBase) model.Parent);
    }


    public ModeSwitcherViewModel ModeSwitcher { get; }
  }
}
