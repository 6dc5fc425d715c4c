using Cognex.Designer.Core;
using Cognex.Designer.Sequences;
using System;
using System.Collections.Generic;
using System.Linq;
using ViDi2;

namespace Cognex.Designer.DeepLearning
{
  /// <summary>
  /// Base for check blocks on an IRedMarking tool, publishing per-view score, pass state and pose.
  /// </summary>
  [ToolType(ToolType.RedCheck)]
  public abstract class DeepLearningRedBlock : DeepLearningBlock<IRedMarking>
  {
    private static readonly string ScorePinSuffix = "Score";
    private static readonly string PassPinSuffix = "Pass";

    private bool _showRegionGraphics;
    
    private List<GenericPin<double>> _scorePins = new List<GenericPin<double>>();
    private bool _showScorePin;

    private List<GenericPin<bool>> _passPins = new List<GenericPin<bool>>();
    private bool _showPassPin;

    private bool _showPosePin;

    //cached parameters
    private string _cachedRegionFilter;
    private double _cachedSamplingDensity;
    private int _cachedSamplingIterations;
    private bool _cachedSimpleRegions;
    private bool _hasCachedParameters;

    /// <summary>
    /// Initialize a new DeepLearningRedBlock.
    /// </summary>
    /// <param name="productSpecificBehavior">A product-specific behavior to get notified for numbers red, by default new InpectionInstanceBehavior() is used.</param>
    protected DeepLearningRedBlock(IProductSpecificBlockBehavior productSpecificBehavior) : base(productSpecificBehavior)
    {
      //set default values
      ShowScorePin = true;
      // Routed through the setters so the pin lists are built now instead of staying empty.
      ShowPassPin = true;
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
        RegionFilter = _cachedRegionFilter;
        SamplingDensity = _cachedSamplingDensity;
        SamplingIterations = _cachedSamplingIterations;
        SimpleRegions = _cachedSimpleRegions;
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
    /// Enable to publish the pass threshold status as a pin.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "Pass")]
    [Description(typeof(Properties.Resources), "EnableToPublishWhetherOrNotTheScoreIsPassing")]
    [Category(typeof(Properties.Resources), "OutputPins")]
    public bool ShowPassPin
    {
      get { return _showPassPin; }
      set
      {
        if (_showPassPin != value)
        {
          _showPassPin = value;
          // Pass pins resize per view only while the flag is on.
          this.UpdatePins(_passPins, PassPinSuffix, _showPassPin);
          OnPropertyChanged("ShowPassPin");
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
          // Pose pins are owned by the product-specific behavior; the block keeps only the flag.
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
      // Both pin sets and pose pins follow MaxViews, each under its own flag.
      this.UpdatePins(_passPins, PassPinSuffix, _showPassPin);
      ProductSpecificBehavior?.UpdateOutputPosePins(_showPosePin, this);
    }

    /// <summary>
    /// Missing views give score -1 and pass false, so an absent view never reads as a pass.
    /// </summary>
    protected override void MoveResultsToOutputPins(IMarking marking)
    {
      var redMarking = marking as IRedMarking;
      // Null or a non-red marking throws before any pin changes.
      if (redMarking == null)
        throw new ArgumentException("marking");

      //set the score pins
      for (int i = 0; i < _scorePins.Count; i++)
      {
        if(i<redMarking.Views.Count)
          _scorePins[i].Value = redMarking.Views[i].Score;
        else
          _scorePins[i].Value = -1;
      }

      //set the pass pins
      for (int i = 0; i < _passPins.Count; i++)
      {
        if (i < redMarking.Views.Count)
          _passPins[i].Value = redMarking.Views[i].Score < redMarking.Views[i].Threshold.Lower;
        else
          _passPins[i].Value = false;
      }

      //set the pose
      if (ProductSpecificBehavior != null)
        ProductSpecificBehavior.MovePosesToOutputPins(redMarking);

      //call base
      base.MoveResultsToOutputPins(marking);
    }

    #endregion

    #region tool parameters

    /// <summary>
    /// Gets/sets the region filter as json string.
    /// This parameter must not be changed while tool is running.
    /// </summary>
    [Saved]
    [Published]
    public string RegionFilter
    {
      get
      {
        var toolValue = _cachedRegionFilter;

        // A loaded tool's filter overrides the cached string; with none, the cache, null until
        // set, is returned.
        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          toolValue = toolParams.RegionFilter;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          // Compared as strings by value, so reassigning an equal filter raises no notification.
          if (toolParams.RegionFilter != value)
          {
            toolParams.RegionFilter = value;
            _cachedRegionFilter = value;
            OnPropertyChanged("RegionFilter");
          }
        }
        else
        {
          // Without a tool only the cache is updated; CompleteLoading copies it into the tool.
          _cachedRegionFilter = value;
          _hasCachedParameters = true;
          OnPropertyChanged("RegionFilter");
        }
      }
    }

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

        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          toolValue = toolParams.SamplingDensity;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          if (toolParams.SamplingDensity != value)
          {
            toolParams.SamplingDensity = value;
            _cachedSamplingDensity = value;
            OnPropertyChanged("SamplingDensity");
          }
        }
        else
        {
          _cachedSamplingDensity = value;
          _hasCachedParameters = true;
          OnPropertyChanged("SamplingDensity");
        }
      }
    }

    /// <summary>
    /// Gets/sets the sampling iterations.
    /// This parameter must not be changed while tool is running.
    /// </summary>
    [Saved]
    [Published]
    public int SamplingIterations
    {
      get
      {
        var toolValue = _cachedSamplingIterations;

        // With a tool loaded the tool's count is returned, not the cache.
        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          toolValue = toolParams.SamplingIterations;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          // Unchanged values are neither written to the tool nor notified.
          if (toolParams.SamplingIterations != value)
          {
            toolParams.SamplingIterations = value;
            _cachedSamplingIterations = value;
            OnPropertyChanged("SamplingIterations");
          }
        }
        else
        {
          _cachedSamplingIterations = value;
          _hasCachedParameters = true;
          OnPropertyChanged("SamplingIterations");
        }
      }
    }

    /// <summary>
    /// Gets/sets the "simple regions" parameter.
    /// This parameter must not be changed while tool is running.
    /// </summary>
    [Saved]
    [Published]
    public bool SimpleRegions
    {
      get
      {
        var toolValue = _cachedSimpleRegions;

        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          toolValue = toolParams.SimpleRegions;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IRedToolParameters;
          // The cache is updated only together with the tool, keeping both in step after a real
          // change.
          if (toolParams.SimpleRegions != value)
          {
            toolParams.SimpleRegions = value;
            _cachedSimpleRegions = value;
            OnPropertyChanged("SimpleRegions");
          }
        }
        else
        {
          _cachedSimpleRegions = value;
          _hasCachedParameters = true;
          OnPropertyChanged("SimpleRegions");
        }
      }
    }

    #endregion
  }
}
