/*
 * Gives deep-learning blocks a typed marking output. The constructor creates a Marking output pin
 * with a default value. UpdateResults asks the subclass for a calibrated marking while holding a
 * lock on the image, and publishes the raw marking when the subclass returns null.
 */
using Cognex.Designer.Sequences;

namespace Cognex.Designer.DeepLearning
{
    public abstract class DeepLearningBlock<Marking> : DeepLearningBlockBase, ISampleProvider where Marking : ViDi2.IMarking
    {
        private GenericPin<Marking> _markingPin;

        protected DeepLearningBlock(IProductSpecificBlockBehavior productSpecificBehavior) : base(productSpecificBehavior)
        {
            this._markingPin = this.CreateOutputPin<Marking>(MarkingOutputPinName);
            this._markingPin.Value = default(Marking);
        }

        public override void UpdateResults(ViDi2.IImage image, ViDi2.IMarking marking)
        {
            ViDi2.IMarking calibratedMarking = null;

            // Calibration runs under a lock on the image object, so it cannot overlap with any
            // other code that locks the same image.
            lock (image)
            {
                calibratedMarking = GetCalibratedMarking(image, marking);
            }

            // Both branches cast to Marking, so a marking of any other type throws
            // InvalidCastException here.
            if (calibratedMarking != null)
                _markingPin.Value = (Marking) calibratedMarking;
            else
                _markingPin.Value = (Marking)marking;
        }

        protected abstract ViDi2.IMarking GetCalibratedMarking(ViDi2.IImage image, ViDi2.IMarking uncalibrated);
    }
}
