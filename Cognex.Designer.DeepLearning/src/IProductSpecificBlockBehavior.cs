/*
 * Declares the product-specific hooks a deep learning block calls to add image, masks and poses
 * pins, register a results tag, and show or fill pose and read-string output pins. Every hook
 * takes the block, except the two Move methods, which take a marking.
 */
using Cognex.Designer.Core.Tags.Internal;
using ViDi2;

namespace Cognex.Designer.DeepLearning
{
   public interface IProductSpecificBlockBehavior
   {
      void AddViewsFromExternalSource(DeepLearningBlockBase block);
      void RegisterResultsTag(DeepLearningBlockBase block);
      Tag ResultsTag { get; }
      void AddImagePin(DeepLearningBlockBase block);
      void AddMasksPin(DeepLearningBlockBase block);
      void AddPosesPin(DeepLearningBlockBase block);
      void UpdateOutputPosePins(bool show , DeepLearningBlockBase block);
      void MovePosesToOutputPins(IMarking marking);
      void UpdateOutputReadStringsPins(bool show, DeepLearningBlockBase block);
      void MoveReadStringsToOutputPins(IBlueMarking marking);
   }
}
