/*
 * Handles VisionPro results for the analyze deep-learning tool. On each run, the base class
 * processes the marking first, and then the marking must be a red marking. The display record is
 * built with the saved CreateHeatmapImage choice, so a heatmap is made only when that option is
 * on. The record shows region graphics per the block's setting and is published on the behavior's
 * record tag once the marking has gone to the output pins. GetCalibratedMarking wraps the raw red
 * marking with the image's pixel-to-selected-space transform.
 */
using System;

using Cognex.VisionPro;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.VisionPro.Properties;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.Sequences;
using ViDi2.VisionPro.Calibration;

namespace Cognex.Designer.DeepLearning.VisionPro
{
  /// <summary>
  /// Custom DeepLearning Block tool for analyzing
  /// </summary>
  [Category(typeof(Cognex.Designer.DeepLearning.Properties.Resources), "DeepLearningVisionTool")]
  [DisplayName("Analyze")]
  [Description(typeof(Cognex.Designer.DeepLearning.Properties.Resources), "DeepLearningRedBlock")]
  [TypeName("DLRed")]
  [RequiredContainer(typeof(DeepLearningSubTaskBase))]
  public class DeepLearningVisionProRedBlock : DeepLearningRedBlock, ICanEnableTransformedRecords
  {
    private bool _shouldDoAffineTransform;
    /// <summary>
    /// Backing field for the saved heatmap option.
    /// </summary>
    private bool _createHeatmapImage;

    /// <summary>
    /// Constructs a new Red Vidi block
    /// </summary>
    public DeepLearningVisionProRedBlock() : base(new VisionProBlockBehavior())
    {
        // The field already starts false, so this assignment raises no change notification.
        CreateHeatmapImage = false;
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
        // The same value set twice raises nothing.
        if (_shouldDoAffineTransform != value)
        {
          _shouldDoAffineTransform = value;
          OnPropertyChanged("ShouldDoAffineTransform");
        }
      }
    }

    /// <summary>
    /// Gets/sets contains a value indicating whether heatmaps should be generated besides the defect image.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.EnabledOptional, ConfigurationOption.DefaultDisabled)]
    [DisplayName(typeof(Resources), "Heatmap")]
    [Description(typeof(Resources), "DisableToPreventTheHeatmapFromBeingCreated")]
    [Category(typeof(Resources), "Graphics")]
    public bool CreateHeatmapImage
    {
        get
        {
            return _createHeatmapImage;
        }

        set
        {
            // The compare keeps reloads and repeated writes of an unchanged value from notifying
            // listeners.
            if (_createHeatmapImage != value)
            {
                _createHeatmapImage = value;
                OnPropertyChanged("CreateHeatmapImage");
            }
        }
    }

    /// <inheritdoc/>
    public override void UpdateResults(ViDi2.IImage image, ViDi2.IMarking marking)
    {
      // The base sees the result before the type check, even when the check then throws.
      base.UpdateResults(image, marking);
      var redMarking = marking as ViDi2.IRedMarking;
      // Anything other than a red marking, including null, is rejected here.
      if (redMarking == null)
      {
        throw new ArgumentException("marking");
      }

      // The heatmap flag is read at build time, so toggling it affects the next run's record only.
      var record = new ViDi2.VisionPro.RedToolRecord(redMarking, image, Name, CreateHeatmapImage);
      record.SetRegionGraphicsVisibility(ShowRegionGraphics);
      MoveResultsToOutputPins(redMarking);
      ((VisionProBlockBehavior)ProductSpecificBehavior).RecordTag.UpdateRecordValue(record);
    }

    /// <inheritdoc/>
    protected override ViDi2.IMarking GetCalibratedMarking(ViDi2.IImage image, ViDi2.IMarking uncalibrated)
    {
      var visionProImage = (image as ViDi2.VisionPro.Image)?.InternalImage;
      if (visionProImage != null)
      {
        // "#" is root pixel space and "." the selected space; a transform that is not linear
        // arrives as null.
        var calibrationTransform = visionProImage.GetTransform(".", "#") as Cognex.VisionPro.CogTransform2DLinear;
        var calibrated = new CalibratedRedMarking();
        calibrated.Init(uncalibrated, calibrationTransform);
        return calibrated;
      }

      // No calibrated marking is returned when the image does not wrap a VisionPro image.
      return null;
    }
  }
}
