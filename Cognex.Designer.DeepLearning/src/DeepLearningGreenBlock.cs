using Cognex.Designer.Core;
using Cognex.Designer.Sequences;
using System;
using System.Collections.Generic;
using ViDi2;

namespace Cognex.Designer.DeepLearning
{
  /// <summary>
  /// Base for localize blocks on an IGreenMarking tool, publishing per-view best-tag score,
  /// best-tag name and pose.
  /// </summary>
  [ToolType(ToolType.GreenLocalize)]
  public abstract class DeepLearningGreenBlock : DeepLearningBlock<IGreenMarking>
  {
    private static readonly string ScorePinSuffix = "Score";
    private static readonly string BestTagPinSuffix = "BestTag";

    private bool _showRegionGraphics;
    
    private List<GenericPin<double>> _scorePins = new List<GenericPin<double>>();
    private bool _showScorePin;

    private List<GenericPin<string>> _bestTagPins = new List<GenericPin<string>>();
    private bool _showBestTagPin;

    private bool _showPosePin;

    //cashed properties to avoid tool null refernces in initinalization phase
    private double _cachedSamplingDensity;
    private double _cachedThreshold;
    private bool _hasCachedParameters;

    /// <summary>
    /// Initialize a new DeepLearningGreenBlock.
    /// </summary>
    /// <param name="productSpecificBehavior">A product-specific behavior to get notified for numbers green, by default new InpectionInstanceBehavior() is used.</param>
    protected DeepLearningGreenBlock(IProductSpecificBlockBehavior productSpecificBehavior) : base(productSpecificBehavior)
    {
      //set default values
      ShowScorePin = true;
      ShowBestTagPin = true;
      ShowRegionGraphics = true;
    }

    /// <summary>
    /// Parameters set or loaded before the tool existed are copied into it once it does.
    /// </summary>
    protected override void CompleteLoading()
    {
      base.CompleteLoading();

      if (Tool != null && _hasCachedParameters)
      {
        SamplingDensity = _cachedSamplingDensity;
        Threshold = _cachedThreshold;
      }
    }

    #region block property

    /// <summary>
    /// Enable to show the region of interest.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "RegionOfInterest")]
    [Description(typeof(Properties.Resources), "EnableToShowTheRegionOfInterest")]
    [Category(typeof(Properties.Resources), "Graphics")]
    public bool ShowRegionGraphics
    {
      get { return _showRegionGraphics; }
      set
      {
        if (_showRegionGraphics != value)
        {
          _showRegionGraphics = value;
          OnPropertyChanged("ShowRegionGraphics");
        }
      }
    }

    /// <summary>
    /// Enable to publish the score as a pin.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "Score")]
    [Description(typeof(Properties.Resources), "EnableToPublishTheScoreAsAPin")]
    [Category(typeof(Properties.Resources), "OutputPins")]
    public bool ShowScorePin
    {
      get { return _showScorePin; }
      set
      {
        if (_showScorePin != value)
        {
          _showScorePin = value;
          this.UpdatePins(_scorePins, ScorePinSuffix, _showScorePin);
          OnPropertyChanged("ShowScorePin");
        }
      }
    }

    /// <summary>
    /// Enable to publish the best tag as a pin.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "BestTag")]
    [Description(typeof(Properties.Resources), "EnableToPublishTheHighestScoringTagAsAPin")]
    [Category(typeof(Properties.Resources), "OutputPins")]
    public bool ShowBestTagPin
    {
      get { return _showBestTagPin; }
      set
      {
        if (_showBestTagPin != value)
        {
          _showBestTagPin = value;
          this.UpdatePins(_bestTagPins, BestTagPinSuffix, _showBestTagPin);
          OnPropertyChanged("ShowBestTagPin");
        }
      }
    }

    /// <summary>
    /// Enable to publish the pose as a pin.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "Pose")]
    [Description(typeof(Properties.Resources), "EnableToPublishThePoseAsAPin")]
    [Category(typeof(Properties.Resources), "OutputPins")]
    public bool ShowPosePin
    {
      get { return _showPosePin; }
      set
      {
        if (_showPosePin != value)
        {
          _showPosePin = value;
          // Pose pins belong to the product-specific behavior; with none, only the flag changes.
          ProductSpecificBehavior?.UpdateOutputPosePins(_showPosePin, this);
          OnPropertyChanged("ShowPosePin");
        }
      }
    }

    #endregion

    #region marking output

    /// <summary>
    /// Call when MaxViews has changed to update the runtime objects.
    /// </summary>
    protected override void OnMaxViewsChanged()
    {
      //add or remove pins
      this.UpdatePins(_scorePins, ScorePinSuffix, _showScorePin);
      // Each pin set is resized on its own flag, so a disabled set stays empty whatever MaxViews
      // is.
      this.UpdatePins(_bestTagPins, BestTagPinSuffix, _showBestTagPin);
      ProductSpecificBehavior?.UpdateOutputPosePins(_showPosePin, this);
    }

    /// <summary>
    /// A view with no best tag is treated like a missing view: score -1 and an empty tag name.
    /// </summary>
    protected override void MoveResultsToOutputPins(IMarking marking)
    {
      var greenMarking = marking as IGreenMarking;
      if (greenMarking == null)
        throw new ArgumentException("marking");

      //set the score pins
      for (int i = 0; i < _scorePins.Count; i++)
      {
        if (i < greenMarking.Views.Count && greenMarking.Views[i].BestTag != null)
          _scorePins[i].Value = greenMarking.Views[i].BestTag.Score;
        else
          _scorePins[i].Value = -1;
      }

      //set the best tag pins
      for (int i = 0; i < _bestTagPins.Count; i++)
      {
        if (i < greenMarking.Views.Count && greenMarking.Views[i].BestTag != null)
          _bestTagPins[i].Value = greenMarking.Views[i].BestTag.Name;
        else
          _bestTagPins[i].Value = String.Empty;
      }

      //set the pose
      if (ProductSpecificBehavior != null)
        ProductSpecificBehavior.MovePosesToOutputPins(greenMarking);

      //call base
      base.MoveResultsToOutputPins(marking);
    }

    #endregion

    #region tool parameters

    /// <summary>
    /// Gets/sets the sampling density applied in all modes.
    /// This parameter must not be changed while tool is running.
    /// </summary>
    [Saved]
    [Published]
    public double SamplingDensity
    {
      get
      {
        var toolValue = _cachedSamplingDensity;

        // A loaded tool overrides the cache; with none, the last value set or loaded is returned.
        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IGreenToolParameters;
          toolValue = toolParams.SamplingDensity;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IGreenToolParameters;
          // Equal values are not written and raise no notification while a tool is loaded.
          if (toolParams.SamplingDensity != value)
          {
            toolParams.SamplingDensity = value;
            _cachedSamplingDensity = value;
            OnPropertyChanged("SamplingDensity");
          }
        }
        else
        {
          // Without a tool the value lives only in the cache and each set notifies.
          _cachedSamplingDensity = value;
          _hasCachedParameters = true;
          OnPropertyChanged("SamplingDensity");
        }
      }
    }

    /// <summary>
    /// Gets/sets the score threshold.
    /// </summary>
    [Saved]
    [Published]
    public double Threshold
    {
      get
      {
        var toolValue = _cachedThreshold;

        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IGreenToolParameters;
          // Reads the tool itself, so a value changed inside the tool shows here while the cache
          // can lag.
          toolValue = toolParams.Threshold;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IGreenToolParameters;
          if (toolParams.Threshold != value)
          {
            toolParams.Threshold = value;
            _cachedThreshold = value;
            OnPropertyChanged("Threshold");
          }
        }
        else
        {
          _cachedThreshold = value;
          _hasCachedParameters = true;
          OnPropertyChanged("Threshold");
        }
      }
    }

    #endregion
  }

}
