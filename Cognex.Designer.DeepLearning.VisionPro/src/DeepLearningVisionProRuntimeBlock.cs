/*
 * Runs a deep learning runtime workspace on a VisionPro image inside a Designer block and
 * publishes the results. On registration it adds an Image input pin and a Sample output pin. Each
 * run converts the input image, processes it through the workspace stream into a new sample, sends
 * the sample out, and builds one record with a sub-record per tool. That record goes into a
 * read-only tag and is also exposed as the block's graphics record. The block subscribes to
 * deployment events when created, refuses deployment without a workspace, and unsubscribes when
 * removed.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.Tags;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.Designer.DeepLearning.VisionPro.Properties;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal;
using Cognex.Designer.VisionPro;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.Diagnostics.Logging;
using Cognex.ServiceLocator;
using Cognex.VisionPro;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using ViDi2;
using ViDi2.Common.Utilities;
using ViDi2.Runtime;
using ViDi2.UI;
using ViDi2.VisionPro;
using ViDi2.VisionPro.Records;

namespace Cognex.Designer.DeepLearning.VisionPro
{
  [Category(typeof(Cognex.Designer.DeepLearning.Properties.Resources), "DeepLearningVision")]
  [DisplayName(typeof(Resources), nameof(Resources.DeepLearningRuntimeBlock))]
  [Description(typeof(Resources), nameof(Resources.BlockUsedToExecuteDeepLearningRuntimeWorkspace))]
  [TypeName(nameof(DeepLearningVisionProRuntimeBlock))]
  [FixedPinConfiguration]
  public class DeepLearningVisionProRuntimeBlock : DeepLearningRuntimeBlockBase, IGraphicsRecordProvider
  {
    public static readonly string ImagePinName = "Image";

    public static readonly string SamplePinName = "Sample";

    private DeepLearningTag _recordTag;

    private bool _createHeatmapImage;

    /// <summary>
    /// The deployment service is looked up through the ViDi2 locator; if none is registered there,
    /// no deployment handlers are attached, including the workspace check.
    /// </summary>
    public DeepLearningVisionProRuntimeBlock()
    {
      Compatibility.EnablePluginControlsCompatibility();

      IDeploymentService deploymentService = ViDi2.Common.Utilities.ServiceLocator.Instance.GetExistingInstanceOrDefault<IDeploymentService>();
      if (deploymentService != null)
      {
        deploymentService.PreDeployment += CheckConfiguration;
        deploymentService.Deploying += Deploying;
        deploymentService.Deployed += Deployed;
        deploymentService.DeploymentFailed += DeploymentFailed;
      }
    }

    /// <summary>
    /// Runs on PreDeployment; it logs and then throws when no workspace is assigned, so the problem
    /// is reported before deployment goes on.
    /// </summary>
    private void CheckConfiguration(object sender, IDeploymentSettings e)
    {
      if (Workspace == null)
      {
        LogManager.GetLogger(typeof(DeepLearningVisionProRuntimeBlock)).Error(Resources.NoRuntimeWorkspaceAssignedToBlock);
        throw new System.InvalidOperationException(Resources.NoRuntimeWorkspaceAssignedToBlock);
      }
    }

    public override Tag OverallResultsTag => this._recordTag;

    public ICogRecord OverallRecord => this._recordTag.GetValue() as ICogRecord;

    [Saved]
    public RecordConfiguration OverallRecordConfiguration { get; set; }

    /// <summary>
    /// Create a heatmap image for the runs
    /// By default the image is not created. Set this value to true to create it.
    /// </summary>
    [Saved]
    [BlockProperty]
    [DisplayName(typeof(Resources), nameof(Resources.Heatmap))]
    [Description(typeof(Resources), nameof(Resources.DisableToPreventTheHeatmapFromBeingCreated))]
    [Category(typeof(Resources), nameof(Resources.Graphics))]
    public bool CreateHeatmapImage
    {
      get
      {
        return _createHeatmapImage;
      }
      set
      {
        // The change notification is raised only when the value really changes; the flag is read
        // later by CreateToolRecord for heatmap-capable tools.
        if (_createHeatmapImage != value)
        {
          _createHeatmapImage = value;
          OnPropertyChanged(nameof(CreateHeatmapImage));
        }
      }
    }



    /// <summary>
    /// The tag is registered under the Image pin name followed by the Record resource text, then
    /// added to the host's tag list; OverallResultsTag and OverallRecord read this same instance.
    /// </summary>
    protected internal override void RegisterOverallResultsTag()
    {
      this._recordTag = new DeepLearningTag(this);
      Cognex.Designer.Core.Internal.Host.Register.RegisterComponent(this._recordTag, ImagePinName + Resources.Record, this);
      Cognex.Designer.Core.Internal.Host.Tags.AddTag(this._recordTag);
    }

    protected internal virtual void UpdateOverallResults()
    {
      var recordName = Handle.Name;

      // Image must already hold the converted input and Sample the processed result. The loop
      // below calls Streams.Single(), which throws unless the workspace has exactly one stream,
      // and adds one sub-record for each descendant tool.
      ICogRecord resultRecordWithImage = new Record(Image, recordName);

      // iterate over all the tool results
      foreach (var tool in Workspace.Streams.Single().Tools.Descendants)
      {
        Record toolRecord = CreateToolRecord(tool);
        resultRecordWithImage.SubRecords.Add(toolRecord);
      }

      // The saved configuration is optional; when it is null the record is published unchanged.
      OverallRecordConfiguration?.ApplyRecordConfiguration(resultRecordWithImage);

      // update the recordTag as the results are computed
      this._recordTag.UpdateRecordValue(resultRecordWithImage);

      OnPropertyChanged(nameof(OverallRecord));
    }

    /// <summary>
    /// Chooses the record type from the tool type; the default enum value yields null and any
    /// unlisted type throws. Classifier and locator records have no heatmap, the other heatmap
    /// tools follow CreateHeatmapImage.
    /// </summary>
    protected virtual Record CreateToolRecord(ViDi2.ITool tool)
    {
      Record toolRecord = null;
      switch (tool.Type)
      {
        case ToolType.Classifier:
          // Markings are looked up by tool name; the as cast yields null when the marking is not
          // of the expected kind.
          toolRecord = new GreenToolRecord(Sample.Markings[tool.Name] as IGreenMarking, Image, tool.Name + " Record");
          break;

        case ToolType.FailClassifier:
          toolRecord = new GreenToolRecord(Sample.Markings[tool.Name] as IGreenMarking, Image, tool.Name + " Record");
          break;

        case ToolType.AnomalyDetection:
        case ToolType.ClassifierWithHeatmap:
          toolRecord = new RedToolRecord(Sample.Markings[tool.Name] as IRedMarking, Image, tool.Name + " Record", CreateHeatmapImage);
          break;

        case ToolType.Locator:
        case ToolType.LocatorWithHeatmap:
          toolRecord = new BlueToolRecord(Sample.Markings[tool.Name] as IBlueMarking, Image, tool.Name + " Record");
          break;

        case ToolType.Segmenter:
          toolRecord = new RedToolRecord(Sample.Markings[tool.Name] as IRedMarking, Image, tool.Name + " Record", CreateHeatmapImage);
          break;

        case default(ToolType):
          break;

        default:
          throw new ArgumentOutOfRangeException();
      }

      return toolRecord;
    }

    protected internal override void CleanupProductSpecificEventHandlers()
    {
      // Removes three of the handlers; PreDeployment stays subscribed here and is removed only in
      // Removed.
      var deploymentService = ServiceLocator.Locator.Current.GetInstanceOrDefault<IDeploymentService>();
      if (deploymentService != null)
      {
        deploymentService.Deploying -= Deploying;
        deploymentService.Deployed -= Deployed;
        deploymentService.DeploymentFailed -= DeploymentFailed;
      }
    }

    protected ViDi2.IImage ConvertToViDiImage(ICogImage imageToConvert)
    {
      return new ViDi2.VisionPro.Image(imageToConvert);
    }

    protected void Deploying(object sender, IDeploymentSettings settings)
    { }

    protected void Deployed(object sender, IDeploymentSettings e)
    { }

    protected void DeploymentFailed(object sender, System.Exception e)
    { }

    /// <summary>
    /// Drops all four deployment handlers before the base removal, so a removed block no longer
    /// checks or reacts to deployments.
    /// </summary>
    public override void Removed()
    {
      var deploymentService = ServiceLocator.Locator.Current.GetInstanceOrDefault<IDeploymentService>();
      if (deploymentService != null)
      {
        deploymentService.PreDeployment -= CheckConfiguration;
        deploymentService.Deploying -= Deploying;
        deploymentService.Deployed -= Deployed;
        deploymentService.DeploymentFailed -= DeploymentFailed;
      }

      base.Removed();
    }

    public IReadOnlyDictionary<string, ICogRecord> GraphicsRecords
    {
      // A new one-entry dictionary is built on every read, keyed by the OverallRecord resource
      // text and holding the current overall record.
      get { return new ReadOnlyDictionary<string, ICogRecord>(new Dictionary<string, ICogRecord> { { Resources.OverallRecord, OverallRecord } }); }
    }

    #region Registration
    /// <summary>
    /// The base registration runs first, then the fixed Image input and Sample output pins are
    /// added; existing names are skipped, so a repeated call adds nothing.
    /// </summary>
    protected override void OnRegisterComplete()
    {
      base.OnRegisterComplete();

      CreateAndAppendIndestructibleInputPin(ImagePinName, typeof(ICogImage));
      CreateAndAppendIndestructibleOutputPin(SamplePinName, typeof(ViDi2.ISample));
    }

    #region Message Passing

    internal void CreateAndAppendIndestructibleInputPin(string name, Type t)
    {
      //ID as the names should be unique.
      if (!Inputs.ContainsKey(name))
      {
        var pin = new IndestructiblePin(name, t, this);
        // A new pin goes after the highest existing index, or at 0 when there are none; for
        // existing indexes 0 and 2 the new pin gets 3.
        pin.Index = Inputs.Any() ? Inputs.Max(p => p.Value.Index) + 1 : 0;
        pin.IsInput = true;

        IndestructiblePin inputPin = pin;
        Inputs.Add(name, inputPin);
      }
    }

    internal void CreateAndAppendIndestructibleOutputPin(string name, Type t)
    {
      //ID as the names should be unique.
      if (!Outputs.ContainsKey(name))
      {
        var pin = new IndestructiblePin(name, t, this);
        pin.Index = Outputs.Any() ? Outputs.Max(p => p.Value.Index) + 1 : 0;
        pin.IsInput = false;

        IndestructiblePin outputPin = pin; //Note: No difference between input and output pins from a VisionPro point of view
        Outputs.Add(name, outputPin);
      }
    }
    #endregion

    #endregion

    /// <summary>
    /// The order matters: Image is set from the input pin first, because both Stream.Process and
    /// UpdateOverallResults read it, and UpdateOverallResults also needs the new Sample.
    /// </summary>
    protected override void ExecuteSequence()
    {
      if (Workspace == null)
      {
        throw new ViDi2.InvalidOperationException(Resources.NoRuntimeWorkspaceAssignedToBlock);
      }
      AssignInputImageToImageProperty();

      // Dispose of the previous sample
      try
      {
        // A ViDi2 error while disposing the old sample is only logged, so the run still goes on to
        // process the new image.
        Sample?.Dispose();
      }
      catch (ViDi2.Exception ex)
      {
        Logger.Error(ex.Message);
      }

      Sample = Stream.Process(Image);

      // The sample is published on the output pin before the overall record is built.
      Outputs[SamplePinName].Value = Sample;
      UpdateOverallResults();
    }

    protected internal virtual void AssignInputImageToImageProperty()
    {
      // The cast throws if the pin holds something other than an ICogImage; a null value is
      // rejected just below.
      var inputImage = (ICogImage)Inputs[ImagePinName].Value;
      if (inputImage == null)
      {
        throw new ViDi2.InvalidOperationException("No input image provided");
      }

      Image = ConvertToViDiImage(inputImage);
    }
  }
}
