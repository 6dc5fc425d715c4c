/*
 * A blue-type deep-learning block whose marking output is an IBlueMarking. It adds graphics
 * toggles, per-view feature and match count pins, and three tool parameters. The two pin toggles
 * and MaxViews changes both go through UpdatePins, so the count pins follow MaxViews. Precision,
 * SamplingDensity and Threshold write through to the runtime tool's parameters when the tool
 * exists and are cached otherwise, and CompleteLoading pushes the cached values into the tool.
 * MoveResultsToOutputPins copies each view's counts from a marking into the pins.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Sequences;
using System;
using System.Collections.Generic;
using System.Linq;
using ViDi2;

namespace Cognex.Designer.DeepLearning
{

    /// <summary>
    /// Replaces the base Red value that ToolType reads and InitializeTool uses to add the tool.
    /// </summary>
    [ToolType(ToolType.Blue)]
    public abstract class DeepLearningBlueBlock : DeepLearningBlock<IBlueMarking>
    {
        private bool _showRegionGraphics;
        private bool _showFeatureGraphics;
        private bool _showMatchGraphics;

        private bool _showNumberOfFeaturesPin;
        private bool _showNumberOfMatchesPin;

        /// <summary>
        /// These cached values stand in while no runtime tool exists; _hasCachedParameters records
        /// that at least one was set that way.
        /// </summary>
        private double _cachedPrecision;
        private double _cachedSamplingDensity;
        private double _cachedThreshold;
        private bool _hasCachedParameters;

        /// <summary>
        /// Per-view count pins. Each list holds MaxViews entries while its Show flag is on and is
        /// empty while the flag is off.
        /// </summary>
        private List<GenericPin<int>> _numberOfFeaturesPins = new List<GenericPin<int>>();
        private List<GenericPin<int>> _numberOfMatchesPins = new List<GenericPin<int>>();

        private static readonly string NumberOfFeaturesPinSuffix = "NumberOfFeatures";
        private static readonly string NumberOfMatchesPinSuffix = "NumberOfMatches";

        protected DeepLearningBlueBlock(IProductSpecificBlockBehavior productSpecificBehavior) : base(productSpecificBehavior)
        {
            // All three graphics flags start on; the count pins start hidden because their flags
            // default to false.
            ShowFeatureGraphics = true;
            ShowMatchGraphics = true;
            ShowRegionGraphics = true;
        }

        /// <summary>
        /// Parameters set or loaded before the tool existed are copied into it once it does.
        /// </summary>
        protected override void CompleteLoading()
        {
            base.CompleteLoading();

            // All three cached fields are written whenever any one was cached. The writes go
            // through the setters, which change the tool only where its value differs.
            if (Tool != null && _hasCachedParameters)
            {
                Precision = _cachedPrecision;
                SamplingDensity = _cachedSamplingDensity;
                Threshold = _cachedThreshold;
            }
        }

        protected override void MoveResultsToOutputPins(IMarking marking)
        {
            // Accepts only an IBlueMarking and throws ArgumentException for anything else.
            IBlueMarking blueMarking = marking as IBlueMarking;

            if (blueMarking == null)
                throw new ArgumentException("marking");

            // Each pin gets its view's feature or match count, or -1 when the marking has fewer
            // views than there are pins; with 3 pins and 2 views, pin 2 gets -1.
            for (int i = 0; i < _numberOfFeaturesPins.Count; i++)
                if (i < blueMarking.Views.Count)
                    _numberOfFeaturesPins[i].Value = blueMarking.Views[i].Features.Count;
                else
                    _numberOfFeaturesPins[i].Value = -1;
            for (int i = 0; i < _numberOfMatchesPins.Count; i++)
                if (i < blueMarking.Views.Count)
                    _numberOfMatchesPins[i].Value = blueMarking.Views[i].Matches.Count;
                else
                    _numberOfMatchesPins[i].Value = -1;

            base.MoveResultsToOutputPins(marking);
        }


        [Category(typeof(Properties.Resources), "Graphics")]
        [Saved]
        [BlockProperty(ConfigurationOption.Configurable, ConfigurationOption.Configurable)]
        [DisplayName(typeof(Properties.Resources), "RegionOfInterest")]
        [Description(typeof(Properties.Resources), "EnableToShowTheRegionOfInterest")]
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

        [Category(typeof(Properties.Resources), "Graphics")]
        [Saved]
        [BlockProperty(ConfigurationOption.Configurable, ConfigurationOption.Configurable)]
        [DisplayName(typeof(Properties.Resources), "Features")]
        [Description(typeof(Properties.Resources), "EnableToShowTheFeatureGraphics")]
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

        [Category(typeof(Properties.Resources), "Graphics")]
        [Saved]
        [BlockProperty(ConfigurationOption.Configurable, ConfigurationOption.Configurable)]
        [DisplayName(typeof(Properties.Resources), "Matches")]
        [Description(typeof(Properties.Resources), "EnableToShowTheMatchGraphics")]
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

        [Category(typeof(Properties.Resources), "OutputPins")]
        [Saved]
        [BlockProperty(ConfigurationOption.Configurable, ConfigurationOption.Configurable)]
        [DisplayName(typeof(Properties.Resources), "NumberOfFeatures")]
        [Description(typeof(Properties.Resources), "EnableToPublishTheNumberOfFeaturesAsAPin")]
        public bool ShowNumberOfFeaturesPin
        {
            get { return _showNumberOfFeaturesPin; }
            set
            {
                if (_showNumberOfFeaturesPin != value)
                {
                    _showNumberOfFeaturesPin = value;
                    // Turning the flag on adds MaxViews pins named with the NumberOfFeatures
                    // suffix; turning it off removes them all.
                    UpdatePins(_numberOfFeaturesPins, NumberOfFeaturesPinSuffix, _showNumberOfFeaturesPin);
                    OnPropertyChanged("ShowNumberOfFeaturesPin");
                }
            }
        }

        [Category(typeof(Properties.Resources), "OutputPins")]
        [Saved]
        [BlockProperty(ConfigurationOption.Configurable, ConfigurationOption.Configurable)]
        [DisplayName(typeof(Properties.Resources), "NumberOfMatches")]
        [Description(typeof(Properties.Resources), "EnableToPublishTheNumberOfMatchesAsAPin")]
        public bool ShowNumberOfMatchesPin
        {
            get { return _showNumberOfMatchesPin; }
            set
            {
                if (_showNumberOfMatchesPin != value)
                {
                    _showNumberOfMatchesPin = value;
                    UpdatePins(_numberOfMatchesPins, NumberOfMatchesPinSuffix, _showNumberOfMatchesPin);
                    OnPropertyChanged("ShowNumberOfMatchesPin");
                }
            }
        }

        protected override void OnMaxViewsChanged()
        {
            // Resizes both count lists; a hidden list stays empty because UpdatePins clears it.
            UpdatePins(_numberOfFeaturesPins, NumberOfFeaturesPinSuffix, _showNumberOfFeaturesPin);
            UpdatePins(_numberOfMatchesPins, NumberOfMatchesPinSuffix, _showNumberOfMatchesPin);
        }

        [Saved]
        [Published]
        public Double Precision
        {
            // Returns the runtime tool's value when the tool exists, otherwise the cached value.
            get
            {
                double retVal = _cachedPrecision;
                if (Tool != null)
                    retVal = (Tool.Parameters as IBlueToolParameters).Precision;

                return retVal;
            }
            // With a tool, both tool and cache are updated, and the change announced, only when
            // the tool's value differs. Without a tool, the value is cached, the cache flagged,
            // and the change always announced.
            set
            {
                if (Tool != null)
                {
                    IBlueToolParameters param = Tool.Parameters as IBlueToolParameters;
                    if (param.Precision != value)
                    {
                        param.Precision = value;
                        _cachedPrecision = value;
                        OnPropertyChanged("Precision");
                    }
                }
                else
                {
                    this._cachedPrecision = value;
                    _hasCachedParameters = true;
                    OnPropertyChanged("Precision");
                }
            }
        }

        [Saved]
        [Published]
        public Double SamplingDensity
        {
            get
            {
                double retVal = _cachedSamplingDensity;
                if (Tool != null)
                    retVal = (Tool.Parameters as IBlueToolParameters).SamplingDensity;

                return retVal;
            }
            set
            {
                if (Tool != null)
                {
                    IBlueToolParameters param = Tool.Parameters as IBlueToolParameters;
                    if (param.SamplingDensity != value)
                    {
                        param.SamplingDensity = value;
                        _cachedSamplingDensity = value;
                        OnPropertyChanged("SamplingDensity");
                    }
                }
                else
                {
                    this._cachedSamplingDensity = value;
                    _hasCachedParameters = true;
                    OnPropertyChanged("SamplingDensity");
                }
            }
        }

        [Saved]
        [Published]
        public Double Threshold
        {
            get
            {
                double retVal = _cachedThreshold;
                if (Tool != null)
                    retVal = (Tool.Parameters as IBlueToolParameters).Threshold;

                return retVal;
            }
            set
            {
                if (Tool != null)
                {
                    IBlueToolParameters param = Tool.Parameters as IBlueToolParameters;
                    if (param.Threshold != value)
                    {
                        param.Threshold = value;
                        _cachedThreshold = value;
                        OnPropertyChanged("Threshold");
                    }
                }
                else
                {
                    this._cachedThreshold = value;
                    _hasCachedParameters = true;
                    OnPropertyChanged("Threshold");
                }
            }
        }
    }
}
