/*
 * Block view for DeepLearningInputsBlock, exported as a single shared instance. Apart from loading
 * its markup, it only exposes the IInternalBlockMouseHandler flag. One mouse-event handler sets
 * the flag to true and the other sets it to false, so it keeps whichever value the latest of those
 * events left.
 */
using Cognex.Designer.Sequences.IDE.Internal.Views;
using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;
using System.Composition;
using System.Windows.Controls;
using System.Windows.Input;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// Interaction logic for DeepLearningInputsBlockView.xaml
    /// </summary>
    [ExportAsBlockView(typeof(DeepLearningInputsBlock), ViewType = typeof(DeepLearningInputsBlockView))]
    [Shared]
    public partial class DeepLearningInputsBlockView : BlockView, IInternalBlockMouseHandler
    {
        public DeepLearningInputsBlockView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts out false, and only the two handlers below change it.
        /// </summary>
        public bool InternalMouseHandlerEnabled { get; set; }

        #region internal mouse handler

        private void EnableChildControlMouseHandler(object sender, MouseEventArgs e)
        {
            InternalMouseHandlerEnabled = true;
        }

        private void DisableChildControlMouseHandler(object sender, MouseEventArgs e)
        {
            InternalMouseHandlerEnabled = false;
        }
        #endregion

    }
}
