/*
 * Base behavior for designer blocks that each own one tool inside a deep-learning stream reached
 * through the parent sub-task. A block finds its runtime and training tools by matching its own
 * Name among the stream's descendants. For that reason a rename is pushed to the tool, and removal
 * detaches the training tool after moving its children out. ShowMarkingInput swaps the inputs
 * between a marking input pin and the image, poses and masks pins supplied by the product-specific
 * behavior. ExecuteSequence processes the current image in Record or Run mode and passes image and
 * marking to UpdateResults, which subclasses implement; ToolSerializationContext carries tool
 * bytes and ROI across export and load.
 */
using System;
using Cognex.Designer.Core;
using Cognex.Designer.Core.ObjectModel.Internal;
using System.Linq;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.Designer.Sequences;
using ViDi2;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Training = ViDi2.Training;
using Runtime = ViDi2.Runtime;

namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// ToolType reads this attribute back with inheritance, and InitializeTool uses the result, so
    /// a subclass can replace Red with its own attribute.
    /// </summary>
    [ToolType(ToolType.Red)]
    public abstract class DeepLearningBlockBase : ConfigurableBlock, IDeepLearningBlockBase, IInternalObjectAccess, INotifyProjectComponent, IProjectComponent
    {
        public static string PosesPinName = "Poses";
        public static string MasksPinName = "Masks";

        public static string ImagePinName = "Image";
        /// <summary>
        /// The marking input and output pins share one name; they live apart in the Inputs and
        /// Outputs collections.
        /// </summary>
        public static string MarkingInputPinName = "Marking";
        public static string MarkingOutputPinName = "Marking";

        /// <summary>
        /// Starts true to match the marking input pin made in the parameterless constructor. The
        /// constructor that takes a product behavior then sets it false, which swaps in the image,
        /// poses and masks pins.
        /// </summary>
        private bool _showMarkingInput = true;
        private MarkingInputPin _markingInputPin;

        public static string ResultsTagName = "InputImage";
        private bool _usingPoses;
        /// <summary>
        /// Number of per-view output pins; the MaxViews setter holds it within 1 to 20.
        /// </summary>
        private int _maxViews = 1;

        private readonly IProductSpecificBlockBehavior _productSpecificBehavior;

        /// <summary>
        /// Creates the marking input pin so the pins agree with ShowMarkingInput's starting value,
        /// and gives each new instance a fresh CopyGuid and an empty serialization context.
        /// </summary>
        protected DeepLearningBlockBase() : base()
        {
            _markingInputPin = new MarkingInputPin(MarkingInputPinName, this);

            CopyGuid = Guid.NewGuid();

            ToolSerialization = new ToolSerializationContext();
        }

        protected DeepLearningBlockBase(IProductSpecificBlockBehavior productSpecificBehavior) : this()
        {
            _productSpecificBehavior = productSpecificBehavior;

            //Blocks that require some user tagging should show the image input by default
            ShowMarkingInput = false;
        }

        #region Tool Serialization

        [Saved]
        public Guid CopyGuid { get; set; }

        #endregion

        #region public properties

        /// <summary>
        /// Reads Uuid directly from Tool, so it needs a runtime tool with this block's name to
        /// exist.
        /// </summary>
        public Guid ToolGuid {  get { return Tool.Uuid; } }

        public virtual IStream Stream
        {
            get
            {
                return ParentSubTask?.Stream;
            }
        }

        public virtual Training.IStream TrainingStream
        {
            get
            {
                return ParentSubTask?.TrainingStream;
            }
        }

        /// <summary>
        /// Matched by block Name across all descendants of the runtime stream. SingleOrDefault
        /// returns null when nothing matches and throws when two tools share the name.
        /// </summary>
        public virtual ITool Tool
        {
            get
            {
                if (Stream == null)
                    return null;

                return Stream.Tools.Descendants.SingleOrDefault(t => t.Name == this.Name);
            }
        }

        /// <summary>
        /// Same name lookup as Tool, run against the training stream instead.
        /// </summary>
        public virtual Training.ITool TrainingTool
        {
            get
            {
                if (TrainingStream == null)
                    return null;

                return TrainingStream.Tools.Descendants.SingleOrDefault(t => t.Name == this.Name);
            }
        }

        public Training.IControl TrainingControl
        {
            get
            {
                return ParentSubTask?.TrainingDevice?.Control;
            }
        }

        public Runtime.IControl RuntimeControl
        {
            get
            {
                return ParentSubTask?.RuntimeDevice?.Control;
            }
        }

        public IWorkspace Workspace
        {
            get
            {
                return ParentSubTask?.Workspace;
            }
        }

        public Training.IWorkspace TrainingWorkspace
        {
            get
            {
                return ParentSubTask?.TrainingWorkspace;
            }
        }

        public ISample Sample
        {
            get
            {
                return ParentSubTask.Sample;
            }
        }

        public Tag ResultsTag
        {
            get
            {
                return ProductSpecificBehavior?.ResultsTag;
            }
        }

        public IProductSpecificBlockBehavior ProductSpecificBehavior
        {
            get
            {
                return _productSpecificBehavior;
            }
        }

        /// <summary>
        /// In Run mode the name comes from the current sample; in every other mode, None included,
        /// it is the sub-task's AddedFilename.
        /// </summary>
        public string CurrentImageName
        {
            get
            {
                switch (Mode)
                {
                    case DeepLearningMode.Run:
                        return Sample?.Name;
                    default:
                        return this.ParentSubTask.AddedFilename;
                }
            }
        }

        [Saved]
        [BlockProperty(ConfigurationOption.Configurable, ConfigurationOption.Configurable)]
        [DisplayName(typeof(Properties.Resources), "Marking")]
        [Description("")]
        [Category(typeof(Properties.Resources), "InputPins")]
        public bool ShowMarkingInput {
            get
            {
                return _showMarkingInput;
            }
            set
            {
                // Only a real change rebuilds pins. Turning the marking input on removes the
                // poses, masks and image pins and creates a new marking input pin. Turning it off
                // asks the product behavior for image, poses and masks pins and drops the marking
                // input.
                if (_showMarkingInput != value)
                {
                    bool reconnectImagePin = false;

                    _showMarkingInput = value;

                    if (_showMarkingInput)
                    {
                        if (Inputs.ContainsKey(PosesPinName))
                        {
                            Inputs.Remove(PosesPinName);
                        }
                        if (Inputs.ContainsKey(MasksPinName))
                        {
                            Inputs.Remove(MasksPinName);
                        }

                        _markingInputPin = new MarkingInputPin(MarkingInputPinName, this);
                        if (Inputs.ContainsKey(ImagePinName))
                        {
                            Inputs.Remove(ImagePinName);
                        }
                    }
                    else
                    {                             
                        // The image pin is requested before the marking input is removed, and the
                        // poses and masks pins come after. All three come through the product
                        // behavior, so with no behavior none are added.
                        ProductSpecificBehavior?.AddImagePin(this);

                        if (Inputs.ContainsKey(MarkingInputPinName))
                        {
                            Inputs.Remove(MarkingInputPinName);
                        }

                        _markingInputPin = null;

                        ProductSpecificBehavior?.AddPosesPin(this);
                        ProductSpecificBehavior?.AddMasksPin(this);

                        reconnectImagePin = true;
                    }

                    // The change is announced before the image pin is reconnected, and the
                    // reconnect happens only when the image input has just been shown.
                    OnPropertyChanged("ShowMarkingInput");

                    if (reconnectImagePin)
                        //reconnect image pin if tool was added to a running sequence
                        ParentSubTask?.ConnectImagePin(this);
                }
            }
        }

        public bool UsingPoses
        {
            get
            {
                return _usingPoses;
            }
            set 
            {
                // The ROI mode depends on both UsingPoses and ShowMarkingInput, so a change here
                // recomputes it.
                if (_usingPoses != value)
                {
                    _usingPoses = value;
                    UpdateExternalROI();
                }
            }
        }

        /// <summary>
        /// Read from the parent sub-task. ParentSubTask is null whenever Parent is not an
        /// IDeepLearningSubTask.
        /// </summary>
        public DeepLearningMode Mode { get { return ParentSubTask.InternalMode; } }

        [Published]
        public IDeepLearningSubTask ParentSubTask
        {
            get
            {
                return Parent as IDeepLearningSubTask;
            }
        }

        [Published]
        public string Instance
        {
            get
            {
                return this.Handle.Name;
            }
        }

        [Saved]
        [BlockProperty(ConfigurationOption.Configurable, ConfigurationOption.Configurable)]
        [DisplayName(typeof(Properties.Resources), "MaxViews")]
        [Description(typeof(Properties.Resources), "TheMaximumExpectedNumberOfViews")]
        [TypeEditor("int", 1, 20, 1)]
        [Category(typeof(Properties.Resources), "OutputPins")]
        public int MaxViews
        {
            get
            {
                return _maxViews;
            }
            set
            {
                // Values outside 1 to 20 throw, matching the editor's range, and an equal value is
                // ignored. Otherwise OnMaxViewsChanged resizes the per-view pins before the change
                // is announced.
                if (value < 1 || value > 20)
                {
                    throw new ArgumentOutOfRangeException();
                }

                if (_maxViews != value)
                {
                    _maxViews = value;

                    OnMaxViewsChanged();

                    OnPropertyChanged("MaxViews");
                }
            }
        }

        [Saved]
        public ToolSerializationContext ToolSerialization { get; set; }

        #endregion

        #region IComponent implementation

        public void Added()
        {
            // A training tool is added only when no runtime tool with this name exists yet; the
            // ROI mode is then applied either way.
            if (Tool == null)
            {
                InitializeTool();
            }

            UpdateExternalROI();
        }

        public void Adding()
        {
        }

        public object GetInternalObject()
        {
            throw new NotSupportedException();
        }

        public void Removed()
        {
        }

        public void Removing()
        {
            // Nothing is detached while the whole sub-task is being removed or while its stream is
            // being serialized and wiped.
            if (ParentSubTask == null)
                return;

            if (!ParentSubTask.IsRemoving && !(this.ParentSubTask as DeepLearningSubTaskBase).IsSerializingAndWipingStream)
            {
                if (TrainingTool != null)
                {
                    // Children are moved to the top level first, so they are no longer under this
                    // tool when it is removed from its parent or from the stream root.
                    foreach (var child in TrainingTool.Children)
                    {
                        child.Move(null);
                    }

                    if (TrainingTool.Parent != null)
                    {
                        TrainingTool.Parent.Children.Remove(TrainingTool.Name);
                    }
                    else
                    {
                        TrainingStream.Tools.Remove(TrainingTool.Name);
                    }
                }
            }
        }

        public void InitializeTool()
        {
            // When the training stream is null, tool is null, and the serialized bytes are kept
            // for a later call.
            Training.ITool tool = TrainingStream?.Tools.Add(Name, ToolType);

            // Imports the saved tool bytes into the newly added tool, so it gets back the content
            // captured in ToolSerialization.
            if (tool != null && ToolSerialization.SerializedTool != null)
            {
                using (MemoryStream memStream = new MemoryStream(ToolSerialization.SerializedTool))
                {
                    tool.Import(memStream);
                }
            }
        }

        #endregion

        #region methods

        public override ProjectContent Export(ExportContext context)
        {
            //Take a snapshot of the tool now in case we are currently training so the Pins will match the tool
            ToolSerializationContext toolSerialization = new ToolSerializationContext(this, context);

            // The snapshot is taken before base.Export runs, then stored under the
            // ToolSerialization key, replacing any value already there.
            ProjectContent retVal = base.Export(context);

            retVal.Content["ToolSerialization"] = toolSerialization;

            return retVal;
        }

        /// <summary>
        /// Without poses, the upstream block is the sibling whose training tool is this tool's
        /// parent in the tool tree. With poses, it is the source of the sequence link whose
        /// destination is this block's Poses pin. Both return null when nothing matches.
        /// </summary>
        public IBlock GetUpstreamBlock()
        {
            if (!UsingPoses)
            {
                return ParentSubTask.ChildDeepLearningBlocks.SingleOrDefault(b => b.TrainingTool == this.TrainingTool?.Parent);
            }
            return ParentSubTask.ChildComponents
                .Where(component => Inputs.ContainsKey(PosesPinName))
                .Select(component => new { component, link = component as Sequences.Internal.SequenceLink })
                .Select(a => new { a.link, posesPin = Inputs[PosesPinName] })
                .Where(a => a.link != null && a.link.DestinationPin == a.posesPin)
                .Select(a => a.link.Source)
                .SingleOrDefault();
        }

        internal void SetParentBlock(DeepLearningBlockBase deepLearningBlock)
        {
            // The tool is moved only when both training tools exist and it is not already under
            // the target. A pending saved ROI is imported afterwards.
            if (this.TrainingTool != null && deepLearningBlock.TrainingTool != null && this.TrainingTool.Parent != deepLearningBlock.TrainingTool)
            {
                this.TrainingTool.Move(deepLearningBlock.TrainingTool);
            }

            if (ToolSerialization.NeedsROIRestored && ToolSerialization.SerializedROI != null)
            {
                RestoreROI();
            }
        }

        internal void ResetParentTool()
        {
            TrainingTool?.Move(null);
        }

        internal void RestoreROI()
        {
            // Callers check that SerializedROI is non-null, because MemoryStream rejects a null
            // buffer. The pending flag is cleared even when there is no training tool to import
            // into.
            using (MemoryStream memStream = new MemoryStream(ToolSerialization.SerializedROI))
            {
                TrainingTool?.RegionOfInterest.Import(memStream);
            }
            ToolSerialization.NeedsROIRestored = false;
        }

        #endregion

        public ToolType ToolType
        {
            get
            {
                // Finds the nearest ToolTypeAttribute up the inheritance chain, so a subclass that
                // declares Blue gets Blue rather than this base's Red.
                var attr = GetType().GetCustomAttribute<ToolTypeAttribute>(true);
                return attr.ToolType;
            }
        }

        protected override void OnNameChanged(object sender, NameChangedEventArgs e)
        {
            base.OnNameChanged(sender, e);

            // The previous name may be dotted; only its last segment is the tool name, so a
            // previous name of Task.Block1 gives Block1.
            var oldName = e.PreviousName.Split('.').Last();

            // Searches the runtime stream and renames only when exactly one tool had the old name
            // and that tool is also a training tool.
            var toolsWithOldName = Stream?.Tools.Descendants.Where(t => t.Name == oldName);

            var tool = (toolsWithOldName != null && toolsWithOldName.Count() == 1) ? toolsWithOldName.First() : null;

            if (tool is Training.ITool)
            {
                (tool as ViDi2.Training.ITool).Name = Name;
            }
        }

        protected override void ExecuteSequence()
        {
            // None mode means no processing at all, so it returns before the image-name check.
            if (Mode == DeepLearningMode.None)
            {
                return;
            }

            // Every other mode needs an image name: the sample name in Run mode, the added file
            // name otherwise.
            if (CurrentImageName == null)
                throw new InvalidArgumentException(string.Format(Properties.Resources.InvalidMode0ForExecutingSequence, Mode));

            // In Tweaking mode, a manual, active ROI has its views for the added file cleared
            // before views are added again from poses. Tweaking then ends without processing or
            // new results.
            if (Mode == DeepLearningMode.Tweaking)
            {
                if (Tool.RegionOfInterest is IManualRegionOfInterest && (Tool.RegionOfInterest as IManualRegionOfInterest).Mode != ManualRegionOfInterestMode.None)
                    (Tool.RegionOfInterest as IManualRegionOfInterest).ClearViews(ParentSubTask.AddedFilename);
            }

            if (UsingPoses)
            {
                ProductSpecificBehavior?.AddViewsFromExternalSource(this);
            }

            // Record processes the database entries whose filename equals the current image name
            // on the selected GPUs, then reads back the marking for the added file. Run processes
            // the sample with the runtime tool and takes the marking stored under this block's
            // Name.
            if (Mode == DeepLearningMode.Record)
            {
                if (TrainingTool == null)
                    throw new InvalidArgumentException("Training tool is null");
                TrainingTool.Database.Process("filename='" + CurrentImageName + "'", false, ParentSubTask.SelectedGPUList.ToList());
                UpdateResults(ParentSubTask.Image, TrainingTool.Database.GetMarking(ParentSubTask.AddedFilename));
            }
            else if (Mode == DeepLearningMode.Run)
            {
                if (Sample == null)
                    throw new InvalidArgumentException(Properties.Resources.SampleIsNull);
                Sample.Process(Tool, ParentSubTask.SelectedGPUList.ToList());
                UpdateResults(Sample.Image, Sample.Markings[Name]);
            }
        }

        /// <summary>
        /// While shown, the pin list is kept at MaxViews entries by adding or removing at the end;
        /// while hidden, every pin is removed. Names are View, a two-digit index and the suffix, so
        /// MaxViews 3 with suffix NumberOfMatches gives View00NumberOfMatches through
        /// View02NumberOfMatches.
        /// </summary>
        public void UpdatePins<T>(List<GenericPin<T>> pins, string suffix, bool show)
        {
            if (show)
            {
                if (MaxViews > pins.Count)
                {
                    for (int i = pins.Count; i < MaxViews; i++)
                    {
                        string name = string.Format("View{0:00}{1}", i, suffix);
                        pins.Add(CreateOutputPin<T>(name));
                    }
                }
                else if (MaxViews < pins.Count)
                {
                    // Removal runs from the end so the remaining indices stay valid; with 5 pins
                    // and MaxViews 2, the pins at indices 4, 3 and 2 are removed.
                    for (int i = pins.Count - 1; i >= MaxViews; i--)
                    {
                        Outputs.Remove(pins[i].Name);
                        pins.RemoveAt(i);
                    }
                }
            }
            else
            {
                // When hidden, each pin is taken out of Outputs, then the list is emptied in one
                // step.
                for (int i = pins.Count - 1; i >= 0; i--)
                {
                    Outputs.Remove(pins[i].Name);
                }
                pins.Clear();
            }
        }

        protected override void CompleteLoading()
        {
            // After loading, the ROI mode is applied again, and a results tag is registered
            // through the product behavior if none exists yet.
            base.CompleteLoading();

            UpdateExternalROI();

            if (ResultsTag == null)
            {
                ProductSpecificBehavior?.RegisterResultsTag(this);
            }
        }

        public abstract void UpdateResults(IImage image, IMarking marking);
        protected virtual void MoveResultsToOutputPins(IMarking marking) { }
        /// <summary>
        /// Called by the MaxViews setter after the value changes, so subclasses can resize their
        /// per-view pins.
        /// </summary>
        protected abstract void OnMaxViewsChanged();


        private void UpdateExternalROI()
        {
            // The manual ROI searches inside a rectangle only when the marking input is hidden and
            // poses are used; every other combination sets it to None. Nothing changes without a
            // training tool or with a ROI that is not manual.
            if (TrainingTool != null && TrainingTool.RegionOfInterest is IManualRegionOfInterest)
                (TrainingTool.RegionOfInterest as IManualRegionOfInterest).Mode = (!ShowMarkingInput && UsingPoses) ? ManualRegionOfInterestMode.SearchInRect : ManualRegionOfInterestMode.None;
        }
    }
}
