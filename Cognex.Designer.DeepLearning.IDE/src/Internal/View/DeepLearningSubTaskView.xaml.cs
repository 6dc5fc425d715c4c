/*
 * Block view for DeepLearningSubTaskBase blocks. It implements IInputPinCreator by handing both
 * calls to its ViewModel when that view model also implements the interface. Otherwise it reports
 * that no pin can be created and returns null. It also keeps the "Canvas" template part once the
 * template is applied, and holds the internal mouse-handler flag.
 */
using Cognex.Designer.DeepLearning.IDE.Internal;
using Cognex.Designer.Sequences.Internal.Blocks;
using Cognex.Designer.Sequences.IDE.Internal.Controls;
using Cognex.Designer.Sequences.IDE.Internal.Views;
using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;
using System.Composition;
using System.Windows;
using System.Windows.Input;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// Interaction logic for DeepLearningSubTaskView.xaml
    /// </summary>
    [ExportAsBlockView(typeof(DeepLearningSubTaskBase), ViewType = typeof(DeepLearningSubTaskView))]
    [Shared]
    public partial class DeepLearningSubTaskView : BlockView, IInputPinCreator, IInternalBlockMouseHandler
    {
        private SmartCanvas _canvas;

        public DeepLearningSubTaskView()
        {
            InitializeComponent();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Left null if the template has no part named "Canvas" or that part is not a
            // SmartCanvas.
            _canvas = GetTemplateChild("Canvas") as SmartCanvas;
        }

        public Sequences.Pin CreateInputPin(System.Type t, string name = null)
        {
            // Checking first means a refused type returns null without the view model's
            // CreateInputPin ever being called.
            if (!CanCreateInputPin(t))
            {
                return null;
            }

            return (ViewModel as IInputPinCreator)?.CreateInputPin(t, name);
        }

        public bool CanCreateInputPin(System.Type type)
        {
            // A null ViewModel, or one that doesn't implement IInputPinCreator, gives false.
            return (ViewModel as IInputPinCreator)?.CanCreateInputPin(type) ?? false;
        }

        /// <summary>
        /// Set to true and false only by the two mouse handlers below.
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
