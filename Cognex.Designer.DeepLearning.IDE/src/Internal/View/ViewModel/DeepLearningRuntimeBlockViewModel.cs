/*
 * Provides the view model for deep learning runtime block views and gives such blocks a light gray
 * background.
 */
using System.Composition;

using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;

using System.Windows.Media;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
    [ExportAsBlockViewModel(new[] { typeof(IBlockViewModel), typeof(DeepLearningRuntimeBlockViewModel), typeof(DeepLearningRuntimeBlockBase) })]
    [Shared]
    public class DeepLearningRuntimeBlockViewModel : BlockViewModel<DeepLearningRuntimeBlockBase>
    {
        // Builds the view model with a null model.
        public DeepLearningRuntimeBlockViewModel() : base(null) { }

        public DeepLearningRuntimeBlockViewModel(DeepLearningRuntimeBlockBase model) : base(model) { }

        public override Color BackgroundColor => Colors.LightGray;
    }
}
