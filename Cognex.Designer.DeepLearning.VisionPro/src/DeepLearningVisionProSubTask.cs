/*
 * Hosts a deep learning sub task that works on VisionPro images. It converts between VisionPro and
 * ViDi images, keeps calibration transforms for training images, builds one overall VisionPro
 * record from its child blocks, and takes part in project deployment. Calibrations are keyed first
 * by training stream Uuid and then by image filename. ChangeInputImageFromDatabase sets
 * AddedFilename, and AddCalibrationInformationForImage then stores under that key. The constructor
 * subscribes the deployment handlers only while the project is not deployed, and Removed
 * unsubscribes them under the same check. RegisterOverallResultsTag must run before
 * UpdateOverallResults or OverallRecord, because both read the tag it creates.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Tags;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.Designer.DeepLearning.VisionPro.Properties;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal;
using Cognex.Designer.VisionPro;
using Cognex.Diagnostics.Logging;
using Cognex.ServiceLocator;
using Cognex.Designer.VisionPro.Interfaces;
using Cognex.VisionPro;
using Cognex.VisionPro.ImageFile;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ViDi2;
using ViDi2.Training;
using ViDi2.Training.UI.ViewModels;
using ViDi2.VisionPro;
using Exception = System.Exception;

namespace Cognex.Designer.DeepLearning.VisionPro
{
    [Category(typeof(Resources), "DeepLearningVision")]
    [DisplayName(typeof(Resources), "DeepLearningSubTask")]
    [Description(typeof(Resources), "SubTaskUsedToProgramAndRunDeepLearningBlocks")]
    [TypeName("DeepLearningVisionProSubTask")]
    [FixedPinConfiguration]
    public class DeepLearningVisionProSubTask : DeepLearningSubTask<ICogImage>
    {
        /// <summary>
        /// Read each time IsDeployed is queried rather than copied into a field.
        /// </summary>
        private readonly IDeploymentStatus _deploymentStatus;
        /// <summary>
        /// Created by RegisterOverallResultsTag and null before that call; UpdateOverallResults
        /// writes each new overall record into it.
        /// </summary>
        private DeepLearningTag _recordTag;
        /// <summary>
        /// Starts empty and is never null, because the Calibrations setter turns null into an empty
        /// array. The calibration methods search it with FirstOrDefault without checking for null.
        /// </summary>
        private CalibrationLookup[] _calibrations = new CalibrationLookup[0];

        /// <summary>
        /// DeepLearningVisionProSubTask constructor
        /// </summary>
        /// <param name="register">The register that created this block</param>
        /// <param name="deploymentStatus">The current deployment status</param>
        public DeepLearningVisionProSubTask(IRegister register, IDeploymentStatus deploymentStatus) : base(register)
        {
            Compatibility.EnablePluginControlsCompatibility();
            TrainingWorkspaceCreated = false;
            SerializedStreamsData = new Dictionary<string, string>();

            // Deployment handlers are attached only to a sequence that is not yet deployed. If no
            // IDeploymentService is registered, no handler is attached.
            _deploymentStatus = deploymentStatus;
            if (!_deploymentStatus.IsDeployed)
            {
                var service = Locator.Current.GetInstanceOrDefault<IDeploymentService>();
                if (service != null)
                {
                    // PreDeployment runs the readiness check. Deploying writes the runtime
                    // workspace and the optional training archive. Deployed and DeploymentFailed
                    // remove temporary files.
                    service.PreDeployment += CheckConfiguration;
                    service.Deploying += Deploying;
                    service.Deployed += Deployed;
                    service.DeploymentFailed += DeploymentFailed;
                }
            }

            // Exposes DeployWithTrainingWorkspace as a boolean combo box under the deployment
            // category, seeded with its current value. Deploying reads it to decide whether to
            // export the training archive.
            AddProperty(
                new SimpleProperty<bool>(this, Resources.Deployment, nameof(DeployWithTrainingWorkspace),
                    Resources.DeployTrainingWorkspace, Resources.SetsIfTheTrainingWorkspaceShouldBeDeployedWithThe,
                    "comboBox_boolean", DeployWithTrainingWorkspace));

            // A dialog filter made of description|patterns pairs: common image formats, .cdb/.idb
            // image database files, and all files.
            ImageFileFilters = $"{Resources.Images}|*.png;*.bmp;*.jpg;*.tiff|{Resources.CognexImageDatabaseFile}|*.cdb;*.idb|{Resources.AllFiles}|*.*";
            // Database files are expanded image by image through AddImagesInCdbFileToDatabase.
            DatabaseFileHandler = new CdbFileHandler(AddImagesInCdbFileToDatabase);
            InitializeViewUpdater(new ViewUpdater(this));
        }
        /// <summary>
        /// PreDeployment handler: when the training workspace is not ready, it logs the error and
        /// throws InvalidOperationException, so the failure goes back to the service that raised
        /// the event.
        /// </summary>
        private void CheckConfiguration(object sender, IDeploymentSettings e)
        {
            if (!TrainingWorkspace.IsReady)
            {
                LogManager.GetLogger(typeof(DeepLearningVisionProSubTask)).Error(Resources.DeploymentFailedWorkspaceIsNotReady);
                throw new System.InvalidOperationException(Resources.DeploymentFailedWorkspaceIsNotReady);
            }
        }

        /// <summary>
        /// Gets whether the sequence has been deployed
        /// </summary>
        public override bool IsDeployed => _deploymentStatus.IsDeployed;

        /// <summary>
        /// Gets the tag containing the results of the last run
        /// </summary>
        public override Tag OverallResultsTag => _recordTag;

        /// <summary>
        /// Returns the record that results from this image processing
        /// </summary>
        public ICogRecord OverallRecord => _recordTag.GetValue() as ICogRecord;

        /// <summary>
        /// Gets a collection of child blocks in this block.
        /// </summary>
        public IEnumerable<DeepLearningBlockBase> ChildVisionProBlocks => ChildDeepLearningBlocks.Where(block => block.ProductSpecificBehavior is VisionProBlockBehavior);

        /// <summary>
        /// Persisted calibration lookups. AddCalibrationInformationForImage adds at most one lookup
        /// per training stream Uuid. Assigning null stores an empty array.
        /// </summary>
        [Saved]
        public CalibrationLookup[] Calibrations
        {
            get => _calibrations;
            set
            {
                if (value == null)
                {
                    _calibrations = new CalibrationLookup[0];
                    return;
                }
                _calibrations = value;
            }
        }

        /// <summary>
        /// Optional. When it is null, UpdateOverallResults skips applying a record configuration.
        /// </summary>
        [Saved]
        public RecordConfiguration OverallRecordConfiguration { get; set; }



        /// <summary>
        /// Loads a training image by filename and converts it to a CogImage. If the current stream
        /// holds calibration for that filename, it rebuilds the calibrated space, then places the
        /// image on the image input pin. The filename is kept in AddedFilename so that a later
        /// AddCalibrationInformationForImage stores its entry under the same key.
        /// </summary>
        public override void ChangeInputImageFromDatabase(string filename)
        {
            AddedFilename = filename;
            // The ViDi image is disposed when this block ends, so only the converted CogImage is
            // kept.
            using (var vidiImg = TrainingStream.Database.GetImage(filename))
            {
                var img = vidiImg.ToCogImage();
                var lookup = Calibrations.FirstOrDefault(candidate => candidate.StreamGuid == TrainingStream.Uuid);
                var calInfo = lookup?.GetCalibrationOrDefault(filename);
                // With no stored calibration, the image is passed on with the coordinate spaces
                // the conversion gave it.
                if (calInfo != null)
                {
                    // The stored calibration transform becomes a "Tweak" space under the root "@",
                    // replacing an existing one of that name. The stored PixelFromRoot transform
                    // is then restored and Tweak is selected, matching what
                    // AddCalibrationInformationForImage recorded.
                    var xform = calInfo.CalibrationTransform;

                    // The image has a PixelFromRoot xform and the calibration xform
                    img.CoordinateSpaceTree.AddSpace("@", "Tweak", xform, true, CogAddSpaceConstants.ReplaceDuplicate);
                    img.PixelFromRootTransform = calInfo.PixelFromRootTransform;
                    img.SelectedSpaceName = "Tweak";

                    xform = img.GetTransform("#", "Tweak");
                    xform.MapPoint(0, 0, out var px, out var py);
                }
                Inputs[ImagePinName].Value = img;
            }
        }

        /// <summary>
        /// Records how the given image is calibrated: the transform from root "@" to the selected
        /// space, plus PixelFromRoot. ChangeInputImageFromDatabase later re-applies these. A null
        /// image throws ArgumentException whose message is the parameter name. With no training
        /// stream, nothing is stored.
        /// </summary>
        protected override void AddCalibrationInformationForImage(ICogImage image)
        {
            var img = image ?? throw new ArgumentException(nameof(image));
            var xform = img.CoordinateSpaceTree.GetTransform("@", img.SelectedSpaceName);

            if (TrainingStream != null)
            {
                var lookup = Calibrations.FirstOrDefault(candidate => candidate.StreamGuid == TrainingStream.Uuid);
                // A lookup is created the first time a stream needs one. Because Calibrations is
                // an array, it is copied to a list, extended, and assigned back through the
                // property setter.
                if (lookup == null)
                {
                    lookup = new CalibrationLookup(TrainingStream.Uuid);
                    var list = Calibrations.ToList();
                    list.Add(lookup);
                    Calibrations = list.ToArray();
                }
                var calibrationInfo = new ImageCoordinateSpaceInfo()
                {
                    CalibrationTransform = xform,
                    PixelFromRootTransform = img.PixelFromRootTransform,
                };

                // Keyed by AddedFilename, so that field must already name the image whose
                // calibration is being stored.
                lookup.AddOrReplaceCalibration(AddedFilename, calibrationInfo);
            }
            xform = img.GetTransform("#", img.SelectedSpaceName);
            xform.MapPoint(0, 0, out var x, out var y);
        }

        /// <summary>
        /// Removes one filename's calibration from the current stream's lookup. With no stream or
        /// no lookup, nothing happens.
        /// </summary>
        protected override void RemoveCalibrationInfoForImage(string filename)
        {
            if (TrainingStream != null)
            {
                var lookup = Calibrations.FirstOrDefault(candidate => candidate.StreamGuid == TrainingStream.Uuid);
                lookup?.RemoveCalibration(filename);
            }
        }

        /// <summary>
        /// Passes the filename of every image currently in the stream's database to
        /// RemoveCalibrationsForImagesNotGiven on that stream's lookup. Does nothing without a
        /// stream or a lookup.
        /// </summary>
        protected override void RemoveStaleCalibrations()
        {
            if (TrainingStream != null)
            {
                var lookup = Calibrations.FirstOrDefault(candidate => candidate.StreamGuid == TrainingStream.Uuid);
                if (lookup != null)
                {
                    var allImages = TrainingStream.Database.List();
                    lookup.RemoveCalibrationsForImagesNotGiven(allImages.Select(viewKey => viewKey.Filename));
                }
            }
        }

        /// <summary>
        /// Creates a DeepLearning block from the given tool type.
        /// </summary>
        /// <param name="type">Block tool type</param>
        /// <returns>A new DeepLearningBlockBase instance</returns>
        public override DeepLearningBlockBase CreateBlock(ToolType type)
        {
            // Maps each of four tool types to its VisionPro block class. Any other ToolType
            // returns null, so callers get no block for it.
            DeepLearningBlockBase result = null;
            
            if (type == ToolType.Blue)
            {
                result = new DeepLearningVisionProBlueBlock();
            }
            else if (type == ToolType.RedCheck)
            {
                result = new DeepLearningVisionProRedBlock();
            }
            else if (type == ToolType.GreenLocalize)
            {
                result = new DeepLearningVisionProGreenBlock();
            }
            else if (type == ToolType.BlueRead)
            {
                result = new DeepLearningVisionProBlueReadBlock();
            }
            return result;
        }

        /// <summary>
        /// Creates the overall record tag, registers it as a component named "InputImage" owned by
        /// this sub task, and adds it to the host's tag list.
        /// </summary>
        protected override void RegisterOverallResultsTag()
        {
            _recordTag = new DeepLearningTag(this);
            Host.Register.RegisterComponent(_recordTag, "InputImage", this);
            Host.Tags.AddTag(_recordTag);
        }

        /// <summary>
        /// Builds a master VisionPro record around the current Image, named after this sub task's
        /// handle. Each child that ran without error adds sub records: a deep learning block adds
        /// its results tag value, and a VisionPro tool block adds every record-valued tag under its
        /// name. Children with no Status or an Error result add nothing. The per-block view tags
        /// are refreshed afterwards because UpdateViewTags finds each block's sub record by name in
        /// this same record.
        /// </summary>
        protected override void UpdateOverallResults()
        {
            var masterName = Handle.Name;
            var tags = Host.Tags.Tags;
            var record = new ViDi2.VisionPro.Records.Record(Image, masterName);
            var subRecords = new List<ICogRecord>();
            
            // Individual block results
            foreach (var childComponent in ChildComponents)
            {
                if (childComponent is DeepLearningBlockBase deepLearningBlock)
                {
                    if (deepLearningBlock.Status != null && deepLearningBlock.Status.Result != ProcessingResult.Error)
                    {
                        // If the results tag value is not an ICogRecord, "as" yields null, which
                        // the later loop filters out.
                        subRecords.Add(deepLearningBlock.ResultsTag.GetValue() as ICogRecord);
                    }
                }
                
                // Lastly pick up view records from Locate and Inspect tools
                if (childComponent is VisionProToolBlock visionProToolBlock &&
                    visionProToolBlock.Status != null && visionProToolBlock.Status.Result != ProcessingResult.Error)
                {
                    foreach (var tag in tags)
                    {
                        // A tag belongs to a tool block when its name starts with the block name
                        // and a dot, so a block whose name is a prefix of another does not get
                        // that block's tags.
                        if (tag.Handle.Name.StartsWith(visionProToolBlock.Handle.Name + "."))
                        {
                            var tagRecord = tag.GetValue() as ICogRecord;
                            if (tagRecord != null)
                            {
                                subRecords.Add(tagRecord);
                            }
                        }
                    }
                }
            }
            // Null entries are skipped here rather than attached as sub records.
            foreach (ICogRecord subRecord in subRecords)
            {
                if (subRecord != null)
                {
                    record.SubRecords.Add(subRecord);
                }
            }
            // Runs only when a configuration is saved, and only after every sub record is
            // attached.
            OverallRecordConfiguration?.ApplyRecordConfiguration(record);

            // Transforming Masks
            // Calculating affine transformed views (mask and poses) for CogRedLine block
            // In the block upon Run, we do not know the image rectangle in the pixel coordinate system 
            // (usually image frame relative to calibration plate) -> overall record needed 
            // where affine transform into the target reference frame is applied (known only after Run)

            foreach (var deepLearningBlock in ChildVisionProBlocks)
            {
                (deepLearningBlock.ProductSpecificBehavior as VisionProBlockBehavior).UpdateViewTags(record, deepLearningBlock);
            }

            // Published after the view tags were refreshed from the finished record. The property
            // change lets bindings on OverallRecord re-read the tag value.
            _recordTag.UpdateRecordValue(record);
            OnPropertyChanged("OverallRecord");
        }

        /// <summary>
        /// Detaches the Deploying, Deployed and DeploymentFailed handlers when not deployed.
        /// PreDeployment is detached in Removed.
        /// </summary>
        protected override void CleanupProductSpecificEventHandlers()
        {
            if (!IsDeployed)
            {
                var service = Locator.Current.GetInstanceOrDefault<IDeploymentService>();
                if (service != null)
                {
                    service.Deploying -= Deploying;
                    service.Deployed -= Deployed;
                    service.DeploymentFailed -= DeploymentFailed;
                }
            }
        }

        /// <summary>
        /// Wraps a VisionPro image in the ViDi2.VisionPro Image type that the ViDi side of the sub
        /// task consumes.
        /// </summary>
        protected override IImage ConvertToViDiImage(ICogImage imageToConvert)
        {
            return new Image(imageToConvert);
        }

        /// <summary>
        /// Opens the database file read-only and adds each of its images to the given database
        /// under "&lt;name without extension&gt;_&lt;index&gt;.bmp". For example, parts.cdb holding
        /// three images yields parts_0.bmp, parts_1.bmp and parts_2.bmp.
        /// </summary>
        private void AddImagesInCdbFileToDatabase(FileInfo cdbFileInfo, IDatabase currentDatabase)
        {
            using (var cdb = new CogImageFileCDB())
            {
                cdb.Open(cdbFileInfo.FullName, CogImageFileModeConstants.Read);
                for (var i = 0; i < cdb.Count; i++)
                {
                    var visionProImg = cdb[i];
                    currentDatabase.AddImage(new Image(visionProImg), Path.GetFileNameWithoutExtension(cdbFileInfo.Name) + "_" + i + ".bmp");
                }
            }
        }

        /// <summary>
        /// Deploying handler: switches the sub task to Run mode and rebuilds the runtime workspace
        /// under the deployment folder. When DeployWithTrainingWorkspace is set, it also exports
        /// the training workspace to TrainingWorkspaceArchivePath.
        /// </summary>
        protected void Deploying(object sender, IDeploymentSettings settings)
        {
            // Captured before anything changes, so its unique name can be put back into
            // WorkspaceName if the runtime step throws.
            var workspace = TrainingWorkspace;

            try
            {
                var runtimePath = new DirectoryInfo(Path.Combine(settings.DeploymentFolder, RuntimeWorkspacesDirectory));
                // When OverwriteFolders is false, an existing runtime workspaces directory is
                // deleted with its contents before the runtime workspace is produced.
                if (!settings.OverwriteFolders && runtimePath.Exists)
                {
                    runtimePath.Delete(true);
                }

                InternalMode = DeepLearningMode.Run;
                UpdateRuntimeWorkspace();
            }
            catch (Exception ex)
            {
                // Sets WorkspaceName back to the captured workspace's unique name, then rethrows
                // so the deployment service still sees the failure.
                WorkspaceName = workspace.UniqueName;
                throw ex;
            }

            if (DeployWithTrainingWorkspace)
            {
                // Same rule as for the runtime directory: without OverwriteFolders, the previous
                // training archive directory and the folder named after WorkspaceName are removed
                // first.
                if (!settings.OverwriteFolders)
                {
                    var trainingArchivePath = new DirectoryInfo(Path.Combine(settings.DeploymentFolder, TrainingArchiveDirectory));
                    if (trainingArchivePath.Exists)
                    {
                        trainingArchivePath.Delete(true);
                    }

                    var trainingWorkspacePath = new DirectoryInfo(Path.Combine(settings.DeploymentFolder, WorkspaceName));
                    if (trainingWorkspacePath.Exists)
                    {
                        trainingWorkspacePath.Delete(true);
                    }
                }

                // The archive's parent directory is created if missing. FileMode.Create truncates
                // any existing archive file before the exported stream is copied in.
                Directory.CreateDirectory(Path.GetDirectoryName(TrainingWorkspaceArchivePath));
                using (var ms = TrainingWorkspace.Export(true))
                using (var fs = new FileStream(TrainingWorkspaceArchivePath, FileMode.Create))
                {
                    ms.CopyTo(fs);
                }
            }
        }

        /// <summary>
        /// After a successful deploy, deletes the runtime workspace file and, if it is set and
        /// exists, the extracted training archive directory. File.Delete does not throw when the
        /// file is already absent.
        /// </summary>
        protected void Deployed(object sender, IDeploymentSettings e)
        {
            File.Delete(RuntimeWorkspacePath);

            var directoryPath = TrainingWorkspaceArchiveRootDirectory;
            if (directoryPath != null)
            {
                var extractedPath = new DirectoryInfo(directoryPath);
                if (extractedPath.Exists)
                {
                    extractedPath.Delete(true);
                }
            }
        }

        /// <summary>
        /// Failure cleanup removes the same runtime file and archive directory, each only if it
        /// exists.
        /// </summary>
        protected void DeploymentFailed(object sender, Exception e)
        {
            if (File.Exists(RuntimeWorkspacePath))
            {
                File.Delete(RuntimeWorkspacePath);
            }

            var trainingArchiveDirectory = TrainingWorkspaceArchiveRootDirectory;

            if (trainingArchiveDirectory != null)
            {
                var extractedPath = new DirectoryInfo(trainingArchiveDirectory);
                if (extractedPath.Exists)
                {
                    extractedPath.Delete(true);
                }
            }
        }

        /// <summary>
        /// Called when this component is removed from the project.
        /// </summary>
        public override void Removed()
        {
            // Uses the same condition as the constructor's subscription, so the four handlers
            // attached there are detached before the base class finishes removal.
            if (!_deploymentStatus.IsDeployed)
            {
                var service = Locator.Current.GetInstanceOrDefault<IDeploymentService>();
                if (service != null)
                {
                    service.PreDeployment -= CheckConfiguration;
                    service.Deploying -= Deploying;
                    service.Deployed -= Deployed;
                    service.DeploymentFailed -= DeploymentFailed;
                }
            }

            base.Removed();
        }
    }
}
