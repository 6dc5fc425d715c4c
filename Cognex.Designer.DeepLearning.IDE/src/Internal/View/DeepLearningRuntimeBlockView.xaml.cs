/*
 * Provides the canvas view for a deep learning runtime block. It forwards input-pin creation to
 * its view model when the view model can create pins, and reports that it can't otherwise. It also
 * exposes a flag that two mouse handlers switch on and off for internal mouse handling.
 */
using System.ComponentModel;
using System.Composition;

using Cognex.Designer.Sequences.IDE.Internal.Views;
using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;
using System.Windows.Input;
using Cognex.Designer.Sequences.IDE.Internal.Controls;


namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    [ExportAsBlockView(typeof(DeepLearningRuntimeBlockBase), ViewType = typeof(DeepLearningRuntimeBlockView))]
    [Shared]
    public partial class DeepLearningRuntimeBlockView : BlockView, IBlockView, Sequences.Internal.Blocks.IInputPinCreator, IInternalBlockMouseHandler
    {
        #region Construction / destruction

        public DeepLearningRuntimeBlockView()
        {
            InitializeComponent();
        }

        #endregion
        SmartCanvas _canvas;
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Null when the template has no "Canvas" part or that part is not a SmartCanvas.
            _canvas = GetTemplateChild("Canvas") as SmartCanvas;
        }

        #region IBlockView

        public Sequences.Pin CreateInputPin( System.Type t, string name = null )
        {
            // Checked first so a view model that can't create pins of this type yields null.
            if (!CanCreateInputPin(t))
                return null;

            return ( ViewModel as Sequences.Internal.Blocks.IInputPinCreator)?.CreateInputPin( t, name );
        }

        public bool CanCreateInputPin(System.Type type)
        {
            // The comparison to true turns a null result, from a view model without pin support,
            // into false.
            return (ViewModel as Sequences.Internal.Blocks.IInputPinCreator)?.CanCreateInputPin(type) == true;
        }

        #endregion

        /// <summary>
        /// Set true and false only by the two handlers below.
        /// </summary>
        public bool InternalMouseHandlerEnabled { get; set; }

        private void EnableChildControlMouseHandler(object sender, MouseEventArgs e)
        {
            this.InternalMouseHandlerEnabled = true;
        }

        private void DisableChildControlMouseHandler(object sender, MouseEventArgs e)
        {
            this.InternalMouseHandlerEnabled = false;
        }
    }
}
