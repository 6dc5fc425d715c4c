using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cognex.Designer.Core;
using Cognex.Designer.Sequences;
using ViDi2;

namespace Cognex.Designer.DeepLearning
{
  /// <summary>
  /// Base for read blocks on an IBlueMarking tool; it adds per-view feature-count and read-string
  /// pins and keeps tool parameters cached while no tool is loaded.
  /// </summary>
  [ToolType(ToolType.BlueRead)]
  public abstract class DeepLearningBlueReadBlock : DeepLearningBlock<IBlueMarking>
  {
    private static readonly string NumberOfFeaturesPinSuffix = "NumberOfFeatures";

    private bool _showRegionGraphics;
    private bool _showFeatureGraphics;
    private bool _showMatchGraphics;

    private List<GenericPin<int>> _numberOfFeaturesPins = new List<GenericPin<int>>();
    private bool _showNumberOfFeaturesPin;
    
    private bool _showStringsPin;

    //cashed properties to avoid tool null refernces in initinalization phase
    private double _cachedPrecision;
    private double _cachedSamplingDensity;
    private double _cachedThreshold;
    private bool _hasCachedParameters;

    /// <summary>
    /// Initialize a new DeepLearningBlueReadBlock.
    /// </summary>
    /// <param name="productSpecificBehavior">A product-specific behavior to get notified for numbers read, by default new InpectionInstanceBehavior() is used.</param>
    protected DeepLearningBlueReadBlock(IProductSpecificBlockBehavior productSpecificBehavior) : base(productSpecificBehavior)
    {
      //set default values
      ShowFeatureGraphics = true;
      ShowMatchGraphics = true;
      ShowRegionGraphics = true;

      //if available, load default tool
      string pathPart = @"tool_templates/BlueReadTrained.vbta";
      // Candidates are tried in order and the first existing template is used, so the root folder
      // takes priority over the "ViDi Suite" subfolder.
      List<string> searchPaths = new List<string>()
      {
        Helper.GetViDiRootEnvironnementVariable(),
        Path.Combine(Helper.GetViDiRootEnvironnementVariable(), @"ViDi Suite")
      };
      string fullpath = "";
      foreach (var searchPath in searchPaths)
      {
        // Cleared on a miss so that after the loop fullpath is either an existing file or empty.
        fullpath = Path.Combine(searchPath, pathPart);
        if (File.Exists(fullpath))
          break;
        else
          fullpath = "";
      }

      // An already loaded or deserialized tool wins, so the template only seeds a block that has
      // none; an empty fullpath fails File.Exists and skips the load.
      if (ToolSerialization.SerializedTool == null && File.Exists(fullpath))
      {
        using (var fs = new FileStream(fullpath, FileMode.Open, FileAccess.Read))
          ToolSerialization.SerializedTool = fs.ToArray();
      }
    }

    /// <summary>
    /// Parameters set or loaded before the tool existed are copied into it once it does.
    /// </summary>
    protected override void CompleteLoading()
    {
      base.CompleteLoading();

      if (Tool != null && _hasCachedParameters)
      {
        Precision = _cachedPrecision;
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
    /// Enable to show the features of a region.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "Features")]
    [Description(typeof(Properties.Resources), "EnableToShowTheFeatureGraphics")]
    [Category(typeof(Properties.Resources), "Graphics")]
    public bool ShowFeatureGraphics
    {
      get { return _showFeatureGraphics; }
      set
      {
        if (_showFeatureGraphics != value)
        {
          _showFeatureGraphics = value;
          OnPropertyChanged("ShowFeatureGraphics");
        }
      }
    }

    /// <summary>
    /// Enable to show the matching quality lines.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "Matches")]
    [Description(typeof(Properties.Resources), "EnableToShowTheMatchGraphics")]
    [Category(typeof(Properties.Resources), "Graphics")]
    public bool ShowMatchGraphics
    {
      get { return _showMatchGraphics; }
      set
      {
        if (_showMatchGraphics != value)
        {
          _showMatchGraphics = value;
          OnPropertyChanged("ShowMatchGraphics");
        }
      }
    }

    /// <summary>
    /// Enable to publish the number of found features as a pin.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "NumberOfFeatures")]
    [Description(typeof(Properties.Resources), "EnableToPublishTheNumberOfFeaturesAsAPin")]
    [Category(typeof(Properties.Resources), "OutputPins")]
    public bool ShowNumberOfFeaturesPin
    {
      get { return _showNumberOfFeaturesPin; }
      set
      {
        if (_showNumberOfFeaturesPin != value)
        {
          _showNumberOfFeaturesPin = value;
          // Adds or removes one pin per view, so the pin list tracks MaxViews only while this flag
          // is on.
          this.UpdatePins(_numberOfFeaturesPins, NumberOfFeaturesPinSuffix, _showNumberOfFeaturesPin);
          OnPropertyChanged("ShowNumberOfFeaturesPin");
        }
      }
    }

    /// <summary>
    /// Enable to publish the read strings.
    /// </summary>
    [Saved]
    [BlockProperty(ConfigurationOption.Set, ConfigurationOption.Connected)]
    [DisplayName(typeof(Properties.Resources), "StringsRead")]
    [Description(typeof(Properties.Resources), "EnableToPublishTheStringsThatWereRead")]
    [Category(typeof(Properties.Resources), "OutputPins")]
    public bool ShowStringsPin
    {
      get { return _showStringsPin; }
      set
      {
        if (_showStringsPin != value)
        {
          _showStringsPin = value;
          // Read-string pins belong to the product-specific behavior; with no behavior, toggling
          // only records the flag.
          ProductSpecificBehavior?.UpdateOutputReadStringsPins(_showStringsPin, this);
          OnPropertyChanged("ShowStringsPin");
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
      this.UpdatePins(_numberOfFeaturesPins, NumberOfFeaturesPinSuffix, _showNumberOfFeaturesPin);
      // Pins are sized per view, so a MaxViews change must resize every enabled pin set or stale
      // pins would remain.
      ProductSpecificBehavior?.UpdateOutputReadStringsPins(_showStringsPin, this);
    }

    /// <summary>
    /// Views beyond the marking's view count get -1, marking "no result" apart from a real count of
    /// zero.
    /// </summary>
    protected override void MoveResultsToOutputPins(IMarking marking)
    {
      var blueMarking = marking as IBlueMarking;
      // Any marking other than IBlueMarking, including null, is rejected before a pin is touched.
      if (blueMarking == null)
        throw new ArgumentException("marking");

      //set the number of features pins
      for (int i = 0; i < _numberOfFeaturesPins.Count; i++)
      {
        if (i < blueMarking.Views.Count)
          _numberOfFeaturesPins[i].Value = blueMarking.Views[i].Features.Count;
        else
          _numberOfFeaturesPins[i].Value = -1;
      }

      //set reading results
      if (ProductSpecificBehavior != null)
        ProductSpecificBehavior.MoveReadStringsToOutputPins(blueMarking);

      //call base
      base.MoveResultsToOutputPins(marking);
    }

    #endregion

    #region tool parameters

    /// <summary>
    /// Gets/sets the precision.
    /// This parameter must not be changed while tool is running.
    /// </summary>
    [Saved]
    [Published]
    public double Precision
    {
      // Falls back to the cache while no tool is loaded, so saved values survive loading before a
      // tool exists.
      get
      {
        var toolValue = _cachedPrecision;

        // Once a tool is loaded its parameter is the source of truth and the cache may be stale.
        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IBlueToolParameters;
          toolValue = toolParams.Precision;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IBlueToolParameters;
          // With a tool loaded, assigning the current value raises no change notification; without
          // one every assignment notifies.
          if (toolParams.Precision != value)
          {
            toolParams.Precision = value;
            _cachedPrecision = value;
            OnPropertyChanged("Precision");
          }
        }
        else
        {
          // Kept only in the cache until a tool exists; CompleteLoading copies it into the tool.
          _cachedPrecision = value;
          _hasCachedParameters = true;
          OnPropertyChanged("Precision");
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
          var toolParams = Tool.Parameters as IBlueToolParameters;
          toolValue = toolParams.SamplingDensity;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IBlueToolParameters;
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
    /// Gets/sets the score threshold.
    /// </summary>
    [Saved]
    [Published]
    public double Threshold
    {
      get
      {
        var toolValue = _cachedThreshold;

        // A loaded tool overrides the cache.
        if (Tool != null)
        {
          var toolParams = Tool.Parameters as IBlueToolParameters;
          toolValue = toolParams.Threshold;
        }

        return toolValue;
      }
      set
      {
        if (Tool != null) //if the tool is initialized then set the actual param
        {
          var toolParams = Tool.Parameters as IBlueToolParameters;
          // The tool is compared and written, and the cache updated only when they differ.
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
