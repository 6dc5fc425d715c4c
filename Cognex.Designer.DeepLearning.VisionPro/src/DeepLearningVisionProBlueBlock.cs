/*
 * Handles VisionPro results for the locate deep-learning tool. After each run, UpdateResults lets
 * the base class process the result first and requires a blue marking. It then builds a display
 * record whose graphics follow the block's visibility settings, sends the marking to the output
 * pins and publishes the record on the behavior's record tag. GetCalibratedMarking wraps the raw
 * marking with the image's pixel-to-selected-space transform.
 */
using System;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.VisionPro.Properties;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.Sequences;
using ViDi2.VisionPro.Calibration;

namespace Cognex.Designer.DeepLearning.VisionPro
{
  /// <summary>
  /// Custom DeepLearning Block tool for locating
  /// </summary>
  [Category(typeof(Cognex.Designer.DeepLearning.Properties.Resources), "DeepLearningVisionTool")]
  [DisplayName("Locate")]
  [Description(typeof(Cognex.Designer.DeepLearning.Properties.Resources), "DeepLearningBlueBlock")]
  [TypeName("DLBlue")]
  [RequiredContainer(typeof(DeepLearningSubTaskBase))]
  public class DeepLearningVisionProBlueBlock : DeepLearningBlueBlock, ICanEnableTransformedRecords
  {
    private bool _shouldDoAffineTransform;

    /// <summary>
    /// Constructs a new Blue Vidi block
    /// </summary>
    public DeepLearningVisionProBlueBlock() : base(new VisionProBlockBehavior())
    {
    }

    /// <inheritdoc/>
    public bool ShouldDoAffineTransform
    {
      get
      {
        return _shouldDoAffineTransform;
      }
      set
      {
        // Listeners hear only of a real change; assigning the current value raises nothing.
        if (_shouldDoAffineTransform != value)
        {
          _shouldDoAffineTransform = value;
          OnPropertyChanged("ShouldDoAffineTransform");
        }
      }
    }

    /// <inheritdoc/>
    public override void UpdateResults(ViDi2.IImage image, ViDi2.IMarking marking)
    {
      // Base processing runs first, so it sees the marking even when the type check below throws.
      base.UpdateResults(image, marking);
      var blueMarking = marking as ViDi2.IBlueMarking;
      // Both null and a marking of any other kind are rejected here.
      if (blueMarking == null)
      {
        throw new ArgumentException("marking");
      }

      var record = new ViDi2.VisionPro.BlueToolRecord(blueMarking, image, Name);
      // The visibility flags are read once, as the record is built; a later change shows only from
      // the next run.
      record.SetRegionGraphicsVisibility(ShowRegionGraphics);
      record.SetFeatureGraphicsVisibility(ShowFeatureGraphics);
      record.SetModelGraphicsVisibility(ShowMatchGraphics);
      MoveResultsToOutputPins(blueMarking);
      ((VisionProBlockBehavior)ProductSpecificBehavior).RecordTag.UpdateRecordValue(record);
    }

    /// <inheritdoc/>
    protected override ViDi2.IMarking GetCalibratedMarking(ViDi2.IImage image, ViDi2.IMarking uncalibrated)
    {
      var visionProImage = (image as ViDi2.VisionPro.Image)?.InternalImage;
      if (visionProImage != null)
      {
        // Maps from root pixel space "#" to the selected space "."; a transform that is not linear
        // comes through as null.
        var calibrationTransform = visionProImage.GetTransform(".", "#") as Cognex.VisionPro.CogTransform2DLinear;
        var calibrated = new CalibratedBlueMarking();
        calibrated.Init(uncalibrated, calibrationTransform);
        return calibrated;
      }

      // An image that is not a VisionPro image, or wraps none, yields null.
      return null;
    }
  }
}
