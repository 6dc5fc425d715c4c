using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Internal.Serialization;
using Cognex.Designer.Core.Project;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal;
using Cognex.Designer.Sequences.Internal.Blocks;
using Cognex.Diagnostics.Logging;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Cognex.ServiceLocator;
using ViDi2;
using ViDi2.Training;
using Exception = System.Exception;

namespace Cognex.Designer.DeepLearning
{
    [TypeName("DeepLearningSubTaskBase")]
    public abstract class DeepLearningSubTaskBase : SubTask, IDynamicPropertyProvider, IDeepLearningSubTask
    {
        #region Private nested types

        #endregion

        #region Public Event
        public event ModeChangedEventHandler ModeChanged;
        public event TrainingDeviceChanged TrainingDeviceChangedEvent;
        public event StreamNameChanged StreamNameChangedEvent;
        #endregion Public Event

        #region Private fields

        private IRegister _register = null;
        private ICustomProperty[] _properties = null;

        private Hashtable _propertyHash = new Hashtable();
        private ViewUpdater _viewUpdater = null;
        private DeepLearningMode _internalMode = DeepLearningMode.Run;
        private DeepLearningMode _externalMode = DeepLearningMode.Run;
        /// <summary>
        /// The workspace name starts with "." followed by a new GUID. The file paths below strip
        /// every "." from it, so ".1f0c…" becomes "1f0c…" plus the extension. Removing() puts
        /// DeletingPrefix in front of this name to mark the workspace for cleanup.
        /// </summary>
        private string _workspaceName = "." + Guid.NewGuid().ToString();
        private string _streamName = DefaultStreamName;
        [Saved]
        public bool TrainingWorkspaceCreated { get; set; } = false;

        private bool _isRegistrationCompleted = false;

        private int[] _selectedGPUList = new int[0];

        private IDatabase _database = null;
        #endregion Private fields

        #region private fields
        private readonly Reference<RuntimeDevice> _runtimeDeviceReference;
        private readonly Reference<TrainingDevice> _trainingDeviceReference;
        protected static readonly ILogger Logger = LogManager.GetLogger("Cognex.Designer.DeepLearning.SubTask");
        #endregion

        #region Protected Properties
        public static readonly string ImagePinName = "Image";
        #endregion Protected Properties
     
        #region public Consts
        public static readonly string RuntimeWorkspacesDirectory = "RuntimeWorkspaces";
        public static readonly string TrainingArchiveDirectory= "TrainingArchives";
        public static readonly string DeletingPrefix = ".deleting";
        public static readonly string RuntimeWorkspaceExtension = ".vrws";
        public static readonly string TrainingArchiveExtension = ".vwsa";
        public static readonly string DefaultStreamName = Cognex.Designer.DeepLearning.Properties.Resources.Default;


        #endregion

        #region public Properties

        #region IDynamicPropertyProvider implementation

        /// <summary>
        /// Occurs when the PropertyList has changed (mostly when new available properties are added/removed)
        /// </summary>
        public event EventHandler<EventArgs> PropertyListChanged;

        /// <summary>
        /// Determines whether the property list contains a property that has the specified name.
        /// </summary>
        /// <param name="propertyName">name of the property to look for</param>
        /// <returns>true if the object is has specified property</returns>
        public bool ContainsProperty(string propertyName)
        {
            return (this._propertyHash.ContainsKey(propertyName));
        }

        /// <summary>
        /// Gets the specified property.
        /// </summary>
        /// <param name="propertyName">name of the property to find</param>
        /// <returns>the specified property</returns>
        public ICustomProperty GetProperty(string propertyName)
        {
            return (this._propertyHash[propertyName] as ICustomProperty);
        }

        /// <summary>
        /// Gets the current available compiler property list.
        /// </summary>
        /// <returns>available custom compiler properties</returns>
        public ICustomProperty[] GetProperties()
        {
            return this._propertyHash.Values.OfType<ICustomProperty>().ToArray();
        }

        protected void AddProperty(ICustomProperty prop)
        {
            this._propertyHash.Add(prop.Name, prop);
            prop.ValueChanged += Prop_ValueChanged;
        }

        #endregion





        /// <summary>
        /// Stores the overall results tag (like "FailFlag" and "State")
        /// </summary>
        public abstract bool IsDeployed { get; }
        public abstract Tag OverallResultsTag { get; }

        /// <summary>
        /// There is no good place in the framework to register tags that the ViDi InputBlocks need.  We need to register these tags AFTER the Register is initialized, so we choose OnRegisterComplete.
        /// </summary>
        protected abstract void RegisterOverallResultsTag();

        /// <summary>
        /// Child class overrides this to write out the OverallResults Tag
        /// </summary>
        protected abstract void UpdateOverallResults();

        /// <summary>
        /// Child class overrides this to clean up the event handlers of the product type being developed.
        /// </summary>
        protected abstract void CleanupProductSpecificEventHandlers();


        public abstract void ChangeInputImageFromDatabase(string filename);

        protected abstract void RemoveCalibrationInfoForImage(string filename);

        protected abstract void RemoveStaleCalibrations();

        public abstract DeepLearningBlockBase CreateBlock(ToolType type);


        #endregion Properties
        #region  public Methods
        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="register">The Register to use when constructing this subtask</param>
        public DeepLearningSubTaskBase(IRegister register) : base(register)
        {
            _register = register; // set the register of the composed SubTask

            // set the image file extension filters
            ImageFileFilters = string.Format("{0}|*.png;*.bmp;*.jpg;*.tiff|{1}|*.*",
                Cognex.Designer.DeepLearning.Properties.Resources.Images,
                Cognex.Designer.DeepLearning.Properties.Resources.AllFiles
            );

            DatabaseFileHandler = null;

            _trainingDeviceReference = new Reference<TrainingDevice>(null);
            _trainingDeviceReference.Connected += _trainingDeviceReference_Connected;
            _trainingDeviceReference.Disconnected += _trainingDeviceReference_Disconnected;
            _trainingDeviceReference.NameChanged += _trainingDeviceReference_NameChanged;

            _runtimeDeviceReference = new Reference<RuntimeDevice>(null);
            _runtimeDeviceReference.Connected += _runtimeDeviceReference_Connected;
            _runtimeDeviceReference.Disconnected += _runtimeDeviceReference_Disconnected;
            _runtimeDeviceReference.NameChanged += _runtimeDeviceReference_NameChanged;


            // Any subtask added to a project needs to register with the service in order for the subtask state to be maintained correctly.
            DeepLearningService dlService = Host.Register.GetComponent(DeepLearningService.DisplayName) as DeepLearningService;
            dlService.AddSubTask(this);

            // Set properties in descending order of importance
            List<ICustomProperty> props = new List<ICustomProperty>();

            props.Add(new DeepLearningDeviceProperty(this, Cognex.Designer.DeepLearning.Properties.Resources.DeepLearning, "TrainingDeviceName", Cognex.Designer.DeepLearning.Properties.Resources.TrainingDevice, Cognex.Designer.DeepLearning.Properties.Resources.SelectADeviceForTraining, "componentpicker", typeof(TrainingDevice)));
            props.Add(new DeepLearningDeviceProperty(this, Cognex.Designer.DeepLearning.Properties.Resources.DeepLearning, "RuntimeDeviceName", Cognex.Designer.DeepLearning.Properties.Resources.RuntimeDevice, Cognex.Designer.DeepLearning.Properties.Resources.SelectADeviceForRuntime, "componentpicker", typeof(RuntimeDevice)));
            props.Add(new SimpleProperty<DeepLearningMode>(this, Cognex.Designer.DeepLearning.Properties.Resources.DeepLearning, "Mode", Cognex.Designer.DeepLearning.Properties.Resources.Mode, Cognex.Designer.DeepLearning.Properties.Resources.SetTheMode, "DLMode", this.Mode));
            props.Add(new SimpleProperty<DeepLearningSubTaskBase>(this, Cognex.Designer.DeepLearning.Properties.Resources.TrainingImages, "EditDatabase", Cognex.Designer.DeepLearning.Properties.Resources.Database, Cognex.Designer.DeepLearning.Properties.Resources.EditTheTrainingDatabase, "DLSubTask", this));
            props.Add(new SimpleProperty<DeepLearningSubTaskBase>(this, Cognex.Designer.DeepLearning.Properties.Resources.StreamsSelection, "StreamEditor", Cognex.Designer.DeepLearning.Properties.Resources.Streams, Cognex.Designer.DeepLearning.Properties.Resources.SelectTheWorkingStream, "StreamEditor", this));
            props.Add(new SimpleProperty<string>(this,Cognex.Designer.DeepLearning.Properties.Resources.DeepLearning, "SelectedGPU", Cognex.Designer.DeepLearning.Properties.Resources.GPUList, Cognex.Designer.DeepLearning.Properties.Resources.ListOfGPU, "GpuEditor", 0, new object[] { this }, SelectedGPU));

            this._properties = props.ToArray();
            foreach (ICustomProperty p in this._properties)
                this.AddProperty(p);

        }
        #region public Gpu functions
        private bool firstCall=true;

        [Published]
        [Saved]

        public int[] SelectedGPUList
        {
            get { return _selectedGPUList; }
            // This is a reference comparison. A freshly built array always counts as a change,
            // even when its contents are the same.
            set { if (_selectedGPUList != value)
                {
                    _selectedGPUList = value;
                    OnPropertyChanged(nameof(SelectedGPUList));
                    OnPropertyChanged(nameof(SelectedGPU));
                    // The grid property is kept in step with the list. Its change then comes back
                    // through Prop_ValueChanged into the SelectedGPU setter.
                    GetProperty(nameof(SelectedGPU)).Value = SelectedGPU;
                }
            }
        }

        public string SelectedGPU
        {
            get
            {
                return SelectedGPUList.ToList().DevicesToReadableString();
            }
            set
            {
                try
                {
                    // A string that cannot be parsed throws here, before SelectedGPUList is
                    // changed.
                    int[] newlist = value.ToDeviceList().ToArray();
                    if (SelectedGPUList != newlist)
                        SelectedGPUList = newlist;
                }
                catch (Exception)
                {
                    // The displayed text is put back to the current list before the parse error is
                    // rethrown.
                    GetProperty(nameof(SelectedGPU)).Value = SelectedGPU;
                    throw;
                }

            }
        }
        #endregion

        #region public Stream Functions
        [Published]
        [Saved]
        public string StreamName
        {
            get { return this._streamName; }
            set
            {
                if (value == this._streamName) return;

                var uiDispatcher = ServiceLocator.Locator.Current.GetInstanceOrDefault<ApplicationDispatcher>()?.Dispatcher;

                // The name is checked before any state changes, so an unknown stream name throws
                // and leaves the current stream untouched. When there is no workspace yet, any
                // name is accepted.
                if (Workspace != null && !Workspace.Streams.Names.Contains(value))
                {
                    throw new InvalidArgumentException(string.Format(Cognex.Designer.DeepLearning.Properties.Resources.___0___IsNotTheNameOfAStreamInTheCurrentWorkspace, value));
                }

                var oldStreamName = this._streamName;
                var changeStream = new Action(() =>
                {

                    // Serialize the stream serializes the child components that are part of the stream (i.e. links, etc. that 
                    // are currently in the workspace but un-supported by the tool yet).
                    if (_streamName != null && _isRegistrationCompleted)
                        this.SerializeAndWipeStream();

                    this._streamName = value;

                    // Deserialize the stream deserializes the child componens in the project and adds the components
                    // back to the workspace needed to add back componets that are part of the selected stream but not
                    // supported by the tool yet.
                    if (_streamName != null && SerializedStreamsData.ContainsKey(this._streamName) && _isRegistrationCompleted)
                    {
                        try
                        {
                            this.DeserializeStream();
                        }
                        catch (Exception) // if for some reason we cannot deserialize the Stream we should roll back
                        {
                            // If the new stream's data cannot be rebuilt, the old name is restored
                            // before rethrowing. The old stream's children have already been wiped
                            // at this point and are not added back.
                            this._streamName = oldStreamName;
                            throw;
                        }
                    }

                    this.SyncDatabaseAndCalibrationsWithStream();


                });

                // The swap adds and removes project components, so it runs on the UI dispatcher
                // when one exists. Invoke blocks until it finishes, so the notifications below see
                // the new name.
                if (uiDispatcher != null)
                {
                    uiDispatcher.Invoke((Delegate)changeStream);
                }
                else
                {
                    changeStream.Invoke();
                }

                // These are raised only after the swap has run, and they are not raised if it
                // threw.
                this.OnPropertyChanged(nameof(StreamName));
                OnStreamNameChanged(this._streamName, oldStreamName);
            }
        }

        /// <summary>
        /// Changes the name of the stream to a new name. This gets set to a "pretty" name 
        /// that the user can view in the Optionsbox interface.
        /// </summary>
        /// <param name="name"></param>
        [Published]
        public void ChangeStreamName(string name)
        {
            StreamName = name;
        }

        public bool IsSerializingAndWipingStream { get; set; } = false;

        [Saved]

        public Dictionary<string, string> SerializedStreamsData { get; set; }

        public ISample Sample { get; protected set; }
        public IEnumerable<DeepLearningBlockBase> ChildDeepLearningBlocks
        {
            get
            {
                return ChildComponents.OfType<DeepLearningBlockBase>();
            }
        }

        public IEnumerable<IProjectComponent> ChildComponentsAdded
        {
            get
            {

                return ChildComponents.Where(c => !IsAutoGeneratedChild(c));
            }
        }

        private bool _IsRemoving = false;
        public bool IsRemoving
        {
            get
            {
                return this._IsRemoving;
            }

            private set
            {
                this._IsRemoving = value;
            }
        }

        public ViDi2.Training.IWorkspace TrainingWorkspace
        {
            get
            {
                if (this.TrainingDevice?.Control == null)
                {
                    return null;
                }

                // Reading this property opens the workspace if it is closed, so even a plain read
                // can have a side effect.
                if (this.TrainingDevice.Control.Workspaces.Names.Contains(WorkspaceName))
                {
                    var ws = this.TrainingDevice.Control.Workspaces[this.WorkspaceName] as ViDi2.Training.IWorkspace;

                    if (ws != null && !ws.IsOpen)
                        ws.Open();

                    return ws;
                }

                return null;
            }
        }

        [Published]
        public virtual ViDi2.IControl Control
        {
            get 
            {
                // When deployed, the runtime device's control is used. Otherwise the training
                // device's control is used. Workspace and Stream follow the same choice.
                if(IsDeployed)
                    return this.RuntimeDevice?.Control;
                return this.TrainingDevice?.Control;
            }
        }

        [Published]
        public ViDi2.IWorkspace Workspace
        {
            get
            {
                if (this.Control != null)
                {
                    if (!this.Control.Workspaces.Names.Contains(this.WorkspaceName))
                    {
                        return null;
                    }

                    return this.Control.Workspaces[this.WorkspaceName];
                }
                return null;

            }
        }



        public ViDi2.IStream Stream
        {
            get
            {
                return Workspace?.Streams[StreamName];  // possibly unsafe for Tweaking workspaces that have no streams
            }
        }

        public ViDi2.Training.IStream TrainingStream
        {
            get
            {
                if (TrainingWorkspace != null)
                {
                    // Reading TrainingStream adds the stream to the workspace if it is missing. A
                    // lookup can therefore create an empty stream.
                    if (!TrainingWorkspace.Streams.Names.Contains(StreamName))
                    {
                        TrainingWorkspace.Streams.Add(StreamName);
                    }
                    return TrainingWorkspace.Streams[StreamName];
                }
                return null;
            }
        }

        public string AddedFilename { get; protected set; } = null;
        [Published]
        public new DeepLearningSubTaskBase Instance => this;
        #endregion

        [Saved]
        public string WorkspaceName
        {
            [Published]
            get { return _workspaceName; }
            set
            {
                _workspaceName = value;
            }
        }

        [Saved]
        public string RuntimeDeviceName
        {
            get { return this._runtimeDeviceReference.Address; }
            set
            {
                if (value == this.RuntimeDeviceName)
                    return;

                this._runtimeDeviceReference.Address = value;
                this.OnPropertyChanged("RuntimeDeviceName");
                this.OnPropertyChanged("RuntimeDevice");
            }
        }

        private bool deployWithTrainingWorkspace = true;

        [Saved]
        public bool DeployWithTrainingWorkspace
        {
            get { return deployWithTrainingWorkspace; }
            set
            {
                // Turning this off deletes the whole training archive folder, including its
                // subfolders. Turning it on creates nothing.
                if(TrainingWorkspaceArchiveRootDirectory != null)
                {
                    DirectoryInfo di = new DirectoryInfo(TrainingWorkspaceArchiveRootDirectory);
                    if(!value && di.Exists)
                        di.Delete(true);
                }
                this.deployWithTrainingWorkspace = value;
                OnPropertyChanged(nameof(DeployWithTrainingWorkspace));
                ICustomProperty prop = this.GetProperty("DeployWithTrainingWorkspace");
                if (prop != null)
                {
                    prop.Value = this.deployWithTrainingWorkspace;
                }
            }
        }

        [Published]
        public RuntimeDevice RuntimeDevice
        {
            get { return this._runtimeDeviceReference.Source; }
        }

        [Saved]
        public string TrainingDeviceName
        {
            get { return this._trainingDeviceReference.Address; }
            set
            {
                if (value == this.TrainingDeviceName)
                    return;

                // The old device is captured before the address changes, so the event can report
                // both the old and the new device.
                TrainingDevice oldDevice = this.TrainingDevice;
                this._trainingDeviceReference.Address = value;
                this.OnPropertyChanged("TrainingDeviceName");
                this.OnPropertyChanged("TrainingDevice");

                OnTrainingDeviceChanged(this.TrainingDevice, oldDevice);
            }
        }

        [Published]
        public TrainingDevice TrainingDevice
        {
            get { return this._trainingDeviceReference.Source; }
        }

        #region Mode members

        public DeepLearningMode InternalMode
        {
            get { return this._internalMode; }
            set
            {
                if (this._internalMode == value)
                    return;

                // When deployed, only Run (which needs a runtime device) and Tweaking (which needs
                // a training device) are allowed. This branch returns before the Mode property's
                // ReadOnly flag is updated.
                if (IsDeployed )
                {
                    switch (value)
                    {
                        case DeepLearningMode.Run:
                            if (this.RuntimeDevice == null)
                                throw new ViDi2.InvalidOperationException(String.Format(Cognex.Designer.DeepLearning.Properties.Resources.CannotUseMode0WhenNoRuntimeDeviceIsAssociated, value));
                            break;

                        case DeepLearningMode.Tweaking:  //everything is editable in Tweaking mode
                            if (this.TrainingDevice == null)
                                throw new ViDi2.InvalidOperationException(String.Format(Cognex.Designer.DeepLearning.Properties.Resources.CannotUseMode0WhenNoTrainingDeviceIsAssociated, value));
                            break;

                        default:
                            throw new ViDi2.InvalidOperationException(String.Format(Cognex.Designer.DeepLearning.Properties.Resources.CannotUseMode0WhenDeployed, value));
                    }

                    this._internalMode = value;
                    if (this.ModeChanged != null)
                        this.ModeChanged(this._internalMode);

                    this.OnPropertyChanged("InternalMode");
                    return;
                }

                this._internalMode = value;
                if (this.ModeChanged != null)
                    this.ModeChanged(this._internalMode);
                this.OnPropertyChanged("InternalMode");

                var modeProp = this.GetProperty("Mode") as SimpleProperty<DeepLearningMode>;

                if (modeProp != null)
                    modeProp.ReadOnly = this._internalMode == DeepLearningMode.Tweaking;
            }
        }

        [Published]
        public DeepLearningMode Mode
        {
            [Published]
            get
            {
                return this._externalMode;
            }
            set
            {
                // Tweaking can only be entered through InternalMode. The external Mode can never
                // hold it, and it cannot be changed while InternalMode is Tweaking.
                if (InternalMode == DeepLearningMode.Tweaking)
                {
                    throw new System.InvalidOperationException(Cognex.Designer.DeepLearning.Properties.Resources.TheModeCannotBeChangedWhileUpdatingViews);
                }
                else if (value == DeepLearningMode.Tweaking)
                {
                    throw new System.ArgumentException(string.Format(Cognex.Designer.DeepLearning.Properties.Resources.TheSubTasks0PropertyCannotBeSetTo1, nameof(Mode), nameof(DeepLearningMode.Tweaking)));
                }
                else
                {
                    if (this._externalMode != value)
                    {
                        // External and internal mode are set together; when the InternalMode checks
                        // throw, Mode keeps its value.
                        this.InternalMode = value;
                        this._externalMode = value;
                        this.OnPropertyChanged(nameof(Mode));
                        this.GetProperty(nameof(Mode)).Value = this._externalMode;
                    }
                }
            }
        }

        [Published]
        public DeepLearningMode GetMode()
        {
            return this.Mode;
        }

        [Published]
        public void SetMode(DeepLearningMode mode)
        {
            this.Mode = mode;
        }

    
        #endregion
        public ViewUpdater ViewUpdater { get { return this._viewUpdater; } }
        public IImage Image { get; protected set; }

        #endregion public Properties

        public string ImageFileFilters { get; protected set; }


        /// <summary>
        /// A handler object dectected the user specified ".cdb" database file path
        /// Used for reading/writing images and images/
        /// </summary>
        public ViDi2.Training.UI.ViewModels.CdbFileHandler DatabaseFileHandler { get; protected set; }

        #region Protected Methods

        /// <summary>
        /// Initializes the ViewUpdater to the specified viewUpdater
        /// </summary>
        /// <param name="viewUpdater">The viewUpdater to use</param>
        protected void InitializeViewUpdater(ViewUpdater viewUpdater)
        {
            this._viewUpdater = viewUpdater;
        }

        public void ResetStreamEditor()
        {
            ICustomProperty prop = this._propertyHash["StreamEditor"] as ICustomProperty;
            if (prop != null)
            {
                // The value is set to null first so that assigning the same instance again still
                // counts as a change and refreshes the editor.
                prop.Value = null;
                prop.Value = this;
            }
        }

        public override bool CanExport()
        {
            return false;
        }

        public DeepLearningBlockBase GetBlockByName(string name)
        {
            return ChildDeepLearningBlocks.SingleOrDefault(c => c.Name == name);
        }
        public override bool CanContain(Type childType)
        {
            // A subtask of the same type cannot be nested inside itself.
            if (childType == this.GetType())
                return false;

            if (base.CanContain(childType))
            {
                if (childType.IsSubclassOf(typeof(DeepLearningBlockBase)))
                {

                    // Deep learning blocks are allowed only when the current control is licensed
                    // for the block's tool type. Without a control, they are always refused.
                    ToolType toolType = childType.GetCustomAttribute<ToolTypeAttribute>(true).ToolType;
                    if (this.Control != null && this.Control.License.Tools.ContainsKey(toolType))
                        return true;

                    Logger.Error(Cognex.Designer.DeepLearning.Properties.Resources.MissingToolLicense + " " + toolType.ToString());
                    return false;
                }
                return true;
            }

            return false;
        }

        #endregion Protected Methods
        #region overrides
        protected override void ExecutionEnd()
        {
            base.ExecutionEnd();
            UpdateOverallResults();
        }
        #endregion

        /// <summary>
        /// Called when one of the members of the project is added
        /// </summary>
        public void Adding()
        {

        }

        /// <summary>
        /// Called when a subtask has been added
        /// </summary>
        public void Added()
        {

        }

        /// <summary>
        /// Called when a subtask is about to be removed
        /// </summary>
        public void Removing()
        {
            IsRemoving = true;

            // The training workspace is renamed with DeletingPrefix instead of being deleted.
            // LoadOrCreateWorkspace removes the prefix again if the subtask comes back.
            // WorkspaceName is changed only when a training workspace exists.
            var DeletingWorkspaceName = DeletingPrefix + this.WorkspaceName;
            if (this.TrainingWorkspace != null)
            {
                this.TrainingWorkspace.DisplayName = DeletingWorkspaceName; //to mark for deletion
                this._workspaceName = DeletingWorkspaceName;
            }

            // Any subtask removed needs to deregister from the service to maintain the subtask state correctly.
            DeepLearningService dlService = Host.Register.GetComponent(DeepLearningService.DisplayName) as DeepLearningService;
            dlService.RemoveSubTask(this);
        }

        /// <summary>
        /// Called when the subtask has been removed
        /// </summary>
        public virtual void Removed()
        {
            CleanupProductSpecificEventHandlers();
            this._trainingDeviceReference.Connected -= _trainingDeviceReference_Connected;
            this._trainingDeviceReference.Disconnected -= _trainingDeviceReference_Disconnected;
            this._trainingDeviceReference.NameChanged -= _trainingDeviceReference_NameChanged;
            this._runtimeDeviceReference.Connected -= _runtimeDeviceReference_Connected;
            this._runtimeDeviceReference.Disconnected -= _runtimeDeviceReference_Disconnected;
            this._runtimeDeviceReference.NameChanged -= _runtimeDeviceReference_NameChanged;

            // Device event handlers are removed only after the product-specific handlers have been
            // cleaned up.
            IsRemoving = false;
        }

        public void SaveWorkspace()
        {
            TrainingWorkspace?.Save(false);
        }

        public override InputsBlock GetInputsBlock()
        {
            var result = this.ChildComponents.SingleOrDefault(p => p is InputsBlock) as InputsBlock;
            if (result == null)
            {
                // Adding new inputs block below all other blocks.
                var blocks = this.ChildComponents.Where(p => p is IBlock && !(p is SubTaskInOutBlock)).ToList();
                double offsetX = 500.0;
                double offsetY = 500.0;
                if (blocks.Any())
                {
                    // New inputs blocks are placed 300 left of the leftmost block, at the blocks'
                    // average OffsetY. For OffsetX 200 and 1000 and OffsetY 600, offsetX =
                    // max(200-300, 0) = 0 and offsetY = max(600, 500) = 600. With no blocks, both
                    // are 500.
                    offsetX = Math.Max(blocks.Min(p => (p as IBlock).OffsetX) - 300.0, 0);
                    offsetY = Math.Max(blocks.Average(p => (p as IBlock).OffsetY), 500.0);
                }

                result = SequenceService.CreateBlock(typeof(DeepLearningInputsBlock), this, offsetX, offsetY, "DeepLearningInputs") as InputsBlock;
                base.AddChild(result);
            }

            return result;
        }

        public string[] AvailableStreams
        {
            get
            {
                string[] availStreams = new string[0];
                 
                // Get All the available Streams in the Training Workspace
                if (this.TrainingWorkspace != null)
                {
                    availStreams = this.TrainingWorkspace.Streams.Names.ToArray();
                }
                return availStreams;
            }
        }

        public void CloneStream()
        {
                string newName = NewNonExistingStreamName(string.Format(Cognex.Designer.DeepLearning.Properties.Resources._0_Cloned, StreamName));

                // Serilization is necessary given the fact that cloning the stream
                // does not add the children components 'automatically' to the image editor
                this.SerializeAndWipeStream();

                this.TrainingStream.Clone(newName);
                this.SerializedStreamsData[newName] = this.SerializedStreamsData[StreamName]; // copy serialization for original stream
                    var originName = this._streamName;
                    // The field is set directly so the StreamName setter does not serialize and
                    // wipe a second time. The notifications are raised by hand below.
                    this._streamName = newName;
                this.DeserializeStream(); // deserialize current stream

                // Lastly we need to make sure the inputImage embedded in the `DlSubtaskBase` is updated
                // The option box input image needs to show the last image in the new training stream
                // if there are images in it.
                SyncDatabaseAndCalibrationsWithStream();

                this.OnPropertyChanged(nameof(AvailableStreams));
                this.OnPropertyChanged(nameof(StreamName));
                OnStreamNameChanged(this._streamName, originName);
        }

        
        public void RenameStream(string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                throw new System.ArgumentException("Stream name cannot be null or empty.");
            }
            // No need to throw an exception if the name exists already
            // If the name exists, 1 will be added to the end of the name.
            newName = NewNonExistingStreamName(newName, true);
            this.TrainingStream.Name = newName;
            // The serialized children move with the stream under the new key. When the name is
            // unchanged, the entry stays where it is.
            if (newName != this.StreamName && this.SerializedStreamsData.ContainsKey(this.StreamName))
            {
                this.SerializedStreamsData[newName] = this.SerializedStreamsData[this.StreamName];
                this.SerializedStreamsData.Remove(this.StreamName);
            }
            this._streamName = newName;
            this.OnPropertyChanged(nameof(StreamName));
            this.OnPropertyChanged(nameof(AvailableStreams));
            this.OnPropertyChanged(nameof(Stream));
            this.OnPropertyChanged(nameof(this.TrainingStream));
        }

        public void RevertStreamName() {
            this.OnPropertyChanged(nameof(StreamName));
        }
        public void AddEmptyStream()
        {
            string newName = NewNonExistingStreamName(Cognex.Designer.DeepLearning.Properties.Resources.Stream);
            TrainingWorkspace.Streams.Add(newName);
            StreamName = newName;
            this.OnPropertyChanged("AvailableStreams");
        }

        public void RemoveStream()
        {
            // At least one stream is required, do not allow removing _all_ streams
            if (this.Workspace.Streams.Count > 1)
            {
                var toDeleteStreamName = this.StreamName;
                // The subtask switches to another stream first, so the stream being deleted is
                // serialized and wiped before it is removed from the workspace. Its stored data is
                // dropped afterwards.
                StreamName = this.Workspace.Streams.Names.Where(s => s != StreamName).First();
                // need to delete serilized stream data also!
                if (SerializedStreamsData.ContainsKey(toDeleteStreamName))
                    SerializedStreamsData.Remove(toDeleteStreamName);
                TrainingWorkspace.Streams.Remove(toDeleteStreamName);

                this.OnPropertyChanged("AvailableStreams");
            }
            else
            {
                throw new System.InvalidOperationException("you are not allowed to remove the last stream");
            }
        }

        #region IProjectComponent implementation

        #region OnRegisterComplete

        protected override void OnRegisterComplete()
        {
            base.OnRegisterComplete();

            //NOTE: At this point, all subtasks have completed their registration and all devices will be found.
            //      However, all devices may not be connected, which is determined by the logon state of the project.

            var devices = Host.Register.FindComponents<TrainingDevice>();
            if (devices.Length > 0)
            {
                ICustomProperty prop = this._propertyHash["TrainingDeviceName"] as ICustomProperty;
                if (prop != null)
                {
                    //NOTE: This is what we want to set it to if the user has not already set it.
                    prop.Value = string.IsNullOrEmpty(this.TrainingDeviceName) ? devices[0].Handle.Name : this.TrainingDeviceName;
                }
            }

            var runtimeDevices = Host.Register.FindComponents<RuntimeDevice>();
            if (runtimeDevices.Length > 0)
            {
                ICustomProperty prop = this._propertyHash["RuntimeDeviceName"] as ICustomProperty;
                if (prop != null)
                {
                    //NOTE: This is what we want to set it to if the user has not already set it.
                    prop.Value = string.IsNullOrEmpty(this.RuntimeDeviceName) ? runtimeDevices[0].Handle.Name : this.RuntimeDeviceName;
                }
            }

            if (this.OverallResultsTag == null)
            {
                // The results tag is registered only once, after the register is ready.
                RegisterOverallResultsTag();
            }

            LoadOrCreateWorkspace();


            // This flag is set last, so stream switches during startup do not serialize or wipe
            // children.
            _isRegistrationCompleted = true;
        }

        #endregion OnRegisterComplete


        #region OnAddChild/OnRemoveChild

        protected override void OnAddChild(IProjectComponent component)
        {
            // The workspace must exist before the first child is attached, because children may be
            // added before OnRegisterComplete runs.
            if (firstCall)
            {
                LoadOrCreateWorkspace();
                firstCall = false;
            }
            base.OnAddChild(component);

            if (component is SequenceLink link)
            {
                if (link.DestinationPin is MarkingInputPin && typeof(ViDi2.IMarking).IsAssignableFrom(link.SourcePin.Type))
                {
                    var parentBlock = link.Source as DeepLearningBlockBase;
                    (link.Destination as DeepLearningBlockBase)?.SetParentBlock(parentBlock);
                }

                if (link.DestinationPath == DeepLearningBlockBase.PosesPinName)
                {
                    var destBlock = this.ChildComponents.FirstOrDefault(b => b.Name == link.DestinationName) as DeepLearningBlockBase;
                    if (destBlock != null)
                    {
                        // A link to the poses pin turns on UsingPoses. An ROI loaded while the pin
                        // was missing is restored once, here.
                        destBlock.UsingPoses = true; // this Type # Blocks have own pin (we need to set them to true if a link is created to make sure the ROI is properly restored from serialization)

                        if (destBlock.ToolSerialization.NeedsROIRestored && destBlock.ToolSerialization.SerializedROI != null) // ROI has been loaded from storage although pin not present at that time, so restore it once!
                            destBlock.RestoreROI();
                    }
                }
            }

            // After startup, pasted or new blocks are linked to the inputs image automatically.
            // During loading, the saved links are used instead.
            if (_isRegistrationCompleted)
                this.ConnectImagePin(component as DeepLearningBlockBase);
        }

        /// <summary>
        /// The image link should be already connected to the InputsBlock when a block is created using the DL SubTaskInputs dialog. However, <br/>
        /// when you paste an existing Tool, either within the same sequence group, or copy/paste into a new Task, the new block will not have <br/>
        /// a link to the input image. We need to add with a helper method that is also used to create a new block. <br/>
        /// </summary>
        /// <param name="deepLearningBlock"></param>
        public void ConnectImagePin(DeepLearningBlockBase deepLearningBlock)
        {
            if (deepLearningBlock != null && deepLearningBlock.Inputs.ContainsKey(DeepLearningBlockBase.ImagePinName))
            {
                var destPin = deepLearningBlock.Inputs[DeepLearningBlockBase.ImagePinName];
                var inputsBlock = this.GetInputsBlock();
                var imagePin = inputsBlock.Outputs[ImagePinName];

                if (inputsBlock != null && !imagePin.Equals(default(KeyValuePair<string, Pin>)) && !destPin.Equals(default(KeyValuePair<string, Pin>)))
                    this.AddLink(inputsBlock, imagePin.Name, deepLearningBlock, destPin.Name, false);
            }
        }

        protected override void OnRemoveChild(IProjectComponent component)
        {
            // Link removals caused by a stream wipe leave the block state alone, because it has
            // already been serialized.
            if (component is SequenceLink && !this.IsSerializingAndWipingStream)
            {
                var link = component as SequenceLink;
                if (link.DestinationPin is MarkingInputPin && typeof(ViDi2.IMarking).IsAssignableFrom(link.SourcePin.Type))
                {
                    (link.Destination as DeepLearningBlockBase)?.ResetParentTool();
                }

                if (link.DestinationPath == DeepLearningBlockBase.PosesPinName)
                {
                    if (link.Destination is DeepLearningBlockBase destBlock)
                    {
                        destBlock.UsingPoses = false;
                    }
                }
            }

            base.OnRemoveChild(component);
        }

        #endregion OnAddChild/OnRemoveChild
        #region Workspace Pathes
        /// <summary>
        /// This creates a new Path that is used to keep the file (".vrws") alive for export, after a new stream was deployed / shipped.<br />
        /// (You need to keep the Workspace file as long as the user is still using as RuntimeControl)<br />
        ///  The file is placed in the Project folder under the RuntimeWorkspaces folder.
        /// </summary>
        public string RuntimeWorkspacePath
        {
            get
            {
                string path = null;
                string projectPath = ServiceLocator.Locator.Current.GetInstance<IProjectSource>().ProjectPath?.LocalPath;

                if (projectPath != null)
                {
                    // For example, a project at C:\P with workspace ".ab12" gives
                    // C:\P\RuntimeWorkspaces\ab12.vrws. Without a project path, the result is
                    // null.
                    path = Path.Combine(Path.Combine(projectPath, RuntimeWorkspacesDirectory), WorkspaceName.Replace(".", string.Empty) + RuntimeWorkspaceExtension);
                }

                return path;
            }
        }

        protected string TrainingWorkspaceArchiveRootDirectory
        {
            get
            {
                string path = null;
                string projectPath = ServiceLocator.Locator.Current.GetInstance<IProjectSource>().ProjectPath?.LocalPath;

                if (projectPath != null)
                {
                    path = Path.Combine(projectPath, TrainingArchiveDirectory);
                }

                return path;
            }
        }

        public string TrainingWorkspaceArchivePath
        {
            get
            {
                string path = null;

                string trainingWorkspaceDirectory = TrainingWorkspaceArchiveRootDirectory;

                if (trainingWorkspaceDirectory != null)
                {
                    // For example, ".ab12" gives <project>\TrainingArchives\ab12.vwsa. The result
                    // is null when the project has no local path.
                    path = Path.Combine(trainingWorkspaceDirectory, WorkspaceName.Replace(".", string.Empty) + TrainingArchiveExtension);
                }

                return path;
            }
        }
        #endregion
        #endregion



        #region Private methods

        private void _trainingDeviceReference_NameChanged(object sender, NameChangedEventArgs e)
        {
            (this._propertyHash["TrainingDeviceName"] as ICustomProperty).Value = this._trainingDeviceReference.Address;
            this.OnPropertyChanged("TrainingDeviceName");
        }

        private void _trainingDeviceReference_Connected(object sender, EventArgs e)
        {
            this.OnPropertyChanged("TrainingDevice");
        }

        private void _trainingDeviceReference_Disconnected(object sender, EventArgs e)
        {
            this.OnPropertyChanged("TrainingDevice");
        }

        private void _runtimeDeviceReference_NameChanged(object sender, NameChangedEventArgs e)
        {
            (this._propertyHash["RuntimeDeviceName"] as ICustomProperty).Value = this._runtimeDeviceReference.Address;
            this.OnPropertyChanged("RuntimeDeviceName");
        }

        private void _runtimeDeviceReference_Connected(object sender, EventArgs e)
        {
            this.OnPropertyChanged("RuntimeDevice");
        }

        private void _runtimeDeviceReference_Disconnected(object sender, EventArgs e)
        {
            this.OnPropertyChanged("RuntimeDevice");
        }

        private bool IsAutoConnectedImageLink(SequenceLink link)
        {
            if (link == null)
                return false;

            var sourceBlock = link.Source as InputsBlock;
            var destBlock = link.Destination as DeepLearningBlockBase;

            if (sourceBlock != null && destBlock != null)
            {
                var destPin = destBlock.Inputs[DeepLearningBlockBase.ImagePinName];
                var imagePin = sourceBlock.Outputs[ImagePinName];

                if (!destPin.Equals(default(KeyValuePair<string, Pin>)) && !imagePin.Equals(default(KeyValuePair<string, Pin>))
                    && link.SourcePin.Name == imagePin.Name && link.DestinationPin.Name == destPin.Name)
                    return true;
            }

            return false;
        }
        private bool IsAutoGeneratedChild(IProjectComponent c)
        {
            return c is SubTaskInOutBlock || IsAutoConnectedImageLink(c as SequenceLink);
        }

       

        private void OnStreamNameChanged(string newStream, string oldStream)
        {
            this.StreamNameChangedEvent?.Invoke(this, newStream, oldStream);
            this.OnPropertyChanged(nameof(OnStreamNameChanged));
            this.OnPropertyChanged("TrainingWorkspace.Streams");
        }

        private void OnTrainingDeviceChanged(TrainingDevice newTrainingDevice, TrainingDevice oldTrainingDevice)
        {
            this.TrainingDeviceChangedEvent?.Invoke(this, newTrainingDevice, oldTrainingDevice);
            this.OnPropertyChanged(nameof(OnTrainingDeviceChanged));
            this.OnPropertyChanged(nameof(TrainingWorkspace));
            this.OnPropertyChanged(nameof(Workspace)); // Updates Workspace for tools
            this.OnPropertyChanged(nameof(Stream)); // Updates Stream for tools
            this.OnPropertyChanged(nameof(TrainingStream)); // Updates Stream for tools

            this.OnPropertyChanged(nameof(this.StreamName)); // Updates StreamName
            this.OnPropertyChanged(nameof(AvailableStreams)); // Updates AvailableStreams
        }

        private void SerializeAndWipeStream()
        {
            if (this._streamName != null)
            {
                // First we need to serialize all the children for the actual stream
                var children = ChildComponentsAdded.OfType<IProjectComponent>().Select(p => ProjectContentFactories.ToContent(p, null, true)).ToArray();

                // The stream's children are stored under the current stream name before anything
                // is removed. DeserializeStream later rebuilds them from this entry only.
                this.SerializedStreamsData[this._streamName] = ObjectSerialization.Serialize(children);

                // then delete the components from the tools. The removing of the child component automatically removes the links as well. 
                // Removing the tools should only be done while serialization is true. The framework behavior when links or tools 
                // are added or removed results in an automatic select set to be initiated. When removing tools there is no point in 
                // prompting to handle de-selection.
                IsSerializingAndWipingStream = true;
                while (ChildComponentsAdded.Count() > 0)
                {
                    var c = ChildComponentsAdded.First();
                    this.RemoveChild(c);
                }
                IsSerializingAndWipingStream = false;
            }
        }

        private void DeserializeStream()
        {
            // A stream with no stored entry is left empty rather than treated as an error.
            if (SerializedStreamsData.ContainsKey(_streamName) 
                && SerializedStreamsData.TryGetValue(this._streamName, out string streamData))
            {
                var deserializedChildren = ObjectSerialization.Deserialize<ProjectContent[]>(streamData);
                foreach (var child in deserializedChildren)
                {
                    this.AddChild(ProjectContentFactories.CreateInstance(child));
                }
            }
        }

        private string NewNonExistingStreamName(string root, bool renaming = false)
        {
            // If we rename, we don't have to create a new name
            if (renaming && root == this._streamName)
            {
                return root;
            }

            // If the name does exist already, take and index on it
            // e.g. foo, then foo1, foo2 and so on
            int i = 0;
            string name = root;

            while (this.TrainingWorkspace.Streams.Names.Contains(name))
            {
                i = i + 1;
                name = root + i;
            }
            return name;
        }

        protected virtual void LoadOrCreateWorkspace()
        {
            try
            {
                if (Control == null)
                    return;

                //Modified rules to make sure event if the tool is deployed but no runtime connection is established the tool shows the last stream in the ShopfloorWeb interface 
                if (IsDeployed)
                {
                    switch (InternalMode)
                    {
                        case DeepLearningMode.Tweaking:
                            break;
                        case DeepLearningMode.Run:
                            // When deployed in Run, the runtime workspace is loaded from the
                            // exported .vrws file in the project folder. Tweaking leaves things as
                            // they are.
                            if (!RuntimeDevice.Control.Workspaces.Names.Contains(WorkspaceName))
                            {
                                RuntimeDevice?.Control.Workspaces.Add(WorkspaceName, this.RuntimeWorkspacePath);
                            }
                            break;
                        default:
                            throw new ViDi2.InvalidOperationException(string.Format(Cognex.Designer.DeepLearning.Properties.Resources.DeployedAndMode0Missmatch, InternalMode));

                    }
                }
                else
                {
                    if (!Control.Workspaces.Names.Contains(WorkspaceName))
                    {


                        // If the Workspace does not exist, we check if it is „marked as deleted" in the Workspace, 
                        // which means the workspace gets a Cleanup when the Workspace is opened from Control

                        if (Control.Workspaces.Names.Contains(DeletingPrefix + WorkspaceName))
                        {
                            //if it does, mark the workspace for future use by deleting the DeletingPrefix again
                            var oldWs = Control.Workspaces[DeletingPrefix + WorkspaceName] as ViDi2.Training.IWorkspace;
                            if (!oldWs.IsOpen)
                                oldWs.Open();

                            oldWs.DisplayName = WorkspaceName;
                        }
                        else
                        {
                            // TrainingWorkspaceCreated is saved with the project. Once set, a
                            // missing workspace is not silently created again as an empty one.
                            if (!TrainingWorkspaceCreated)
                            {
                                // If the Workspace is „marked as deleted" is not present either, create new Workspace in control
                                // invariant this.WorkspaceName='.GUID'
                                var workspace = TrainingDevice.Control.Workspaces.Add(WorkspaceName);
                                workspace.Streams.Add(StreamName);
                            }
                        }
                    }

                    // Now, check again if the workspace has been added in the overall device, and try to open it.
                    if (Control.Workspaces[WorkspaceName] is ViDi2.Training.IWorkspace checkWorkspace && !checkWorkspace.IsOpen)
                        checkWorkspace.Open();
                }

                // Finally, if the control now has the workspace it is valid and we can do our other logic (we should be sure it is open before setting the stream)..
                if (Control != null && Control.Workspaces.Names.Contains(WorkspaceName))
                {
                    // This is set only after the control actually holds the workspace.
                    TrainingWorkspaceCreated = true;
                    //if the workspace and streams are now valid, set the specified stream to the input image
                    if (Control.Workspaces[WorkspaceName] is ViDi2.Training.IWorkspace workspaceCheckToOpen && !workspaceCheckToOpen.IsOpen)
                        workspaceCheckToOpen.Open();

                    SyncDatabaseAndCalibrationsWithStream();
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading becomes an AbortStartupException carrying the original
                // message.
                throw new AbortStartupException(ex.Message, true);
            }
        }


        public IDatabase Database
        {
            get { return this._database; }
            private set {

                // clean up if a database was already assigned
                if (this._database != null)
                {
                    this._database.ImagesRemoved -= _database_ImagesRemoved;
                }

                this._database = value;

                // register events
                if (this._database != null)
                {
                    this._database.ImagesRemoved += _database_ImagesRemoved;
                }
            }
        }

        private void SyncDatabaseAndCalibrationsWithStream()
        {
            // With no training stream, the database becomes null and calibrations are still
            // pruned.
            this.Database = this.TrainingStream?.Database;

            RemoveStaleCalibrations();
        }

        /// <summary>
        /// Handle the Images removed from the database, which needs to get passed to the CalibrationManager.
        /// </summary>
        /// <param name="keys"></param>
        private void _database_ImagesRemoved(ICollection<SortedViewKey> keys)
        {
            foreach (var key in keys)
            {
                RemoveCalibrationInfoForImage(key.Filename);
            }
         }

        private void HandleTrainingDeviceDisconnect(object a, object sender)
        {
            UpdateRuntimeWorkspace();
        }
        private void HandleTrainingDeviceConnect(object a, object sender)
        {
            LoadOrCreateWorkspace();
        }
        public void UpdateRuntimeWorkspace()
        {
            // The folder is created first. FileMode.Create then replaces any earlier export at the
            // same path.
            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(RuntimeWorkspacePath));
            using (var stream = TrainingWorkspace.ExportRuntimeWorkspace())
            using (var fileStream = new FileStream(RuntimeWorkspacePath, FileMode.Create))
                stream.CopyTo(fileStream);
        }

        private void Database_Changed(ICollection<ViewKey> viewKeys)
        {
        }
        #endregion Private methods

        private void Prop_ValueChanged(object sender, EventArgs e)
        {
            ICustomProperty prop = sender as ICustomProperty;
            if (prop != null)
            {
                // Each custom property is written back to the public member with the same name
                // through reflection. A property name that matches no member is ignored without
                // any error.
                PropertyInfo info = this.GetType().GetProperty(prop.Name);
                if (info != null)
                    info.SetValue(this, prop.Value);
            }
        }
    }
}
