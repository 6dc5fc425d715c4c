/*
 * Block view for DeepLearningBlockBase blocks. It does nothing beyond loading its markup, and is
 * exported as a shared instance.
 */
using Cognex.Designer.Sequences.IDE.Internal.Views;
using System.Composition;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// Interaction logic for DeepLearningToolBlockView.xaml
    /// </summary>
    [ExportAsBlockView(typeof(DeepLearningBlockBase), ViewType = typeof(DeepLearningToolBlockView))]
    [Shared]
    public partial class DeepLearningToolBlockView : BlockView
    {
        public DeepLearningToolBlockView()
        {
            InitializeComponent();
        }
    }
}
