/*
 * Handles VisionPro results for the classify deep-learning tool. On each run, the base class sees
 * the marking first, and then the marking must be a green marking. Its display record gets only
 * the region-graphics switch, since unlike the blue blocks it has no feature or match graphics.
 * The marking is copied to the output pins, and the record is placed on the behavior's record tag.
 * GetCalibratedMarking builds a calibrated green marking from the image's pixel-to-selected-space
 * transform.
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
  /// Custom DeepLearning Block tool for classifying
  /// </summary>
  [Category(typeof(Cognex.Designer.DeepLearning.Properties.Resources), "DeepLearningVisionTool")]
  [DisplayName("Classify")]
  [Description(typeof(Cognex.Designer.DeepLearning.Properties.Resources), "DeepLearningGreenBlock")]
  [TypeName("DLGreen")]
  [RequiredContainer(typeof(DeepLearningSubTaskBase))]
  public class DeepLearningVisionProGreenBlock : DeepLearningGreenBlock, ICanEnableTransformedRecords
  {
    private bool _shouldDoAffineTransform;

    /// <summary>
    /// Constructs a new Green Vidi block
    /// </summary>
    public DeepLearningVisionProGreenBlock() : base(new VisionProBlockBehavior())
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
        // No notification is raised when the new value equals the stored one.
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
      // Base handling precedes the type check, so it also runs for a marking that is then refused.
      base.UpdateResults(image, marking);
      var greenMarking = marking as ViDi2.IGreenMarking;
      // Null or a non-green marking throws here.
      if (greenMarking == null)
      {
        throw new ArgumentException("marking");
      }

      var record = new ViDi2.VisionPro.GreenToolRecord(greenMarking, image, Name);
      // Only the region visibility setting applies to classification records.
      record.SetRegionGraphicsVisibility(ShowRegionGraphics);
      MoveResultsToOutputPins(greenMarking);
      ((VisionProBlockBehavior)ProductSpecificBehavior).RecordTag.UpdateRecordValue(record);
    }

    /// <inheritdoc/>
    protected override ViDi2.IMarking GetCalibratedMarking(ViDi2.IImage image, ViDi2.IMarking uncalibrated)
    {
      var visionProImage = (image as ViDi2.VisionPro.Image)?.InternalImage;
      if (visionProImage != null)
      {
        // "#" is root pixel space and "." the selected space; a non-linear transform leaves this
        // null.
        var calibrationTransform = visionProImage.GetTransform(".", "#") as Cognex.VisionPro.CogTransform2DLinear;
        var calibrated = new CalibratedGreenMarking();
        calibrated.Init(uncalibrated, calibrationTransform);
        return calibrated;
      }

      // Images not backed by a VisionPro image give null.
      return null;
    }
  }
}
