/*
 * Supplies the VisionPro-typed side of a deep learning block. It creates the image, masks and
 * poses input pins, registers the block's results tag, and turns external masks and poses into
 * manual region-of-interest views. It also copies run results to pose and string output pins and
 * builds per-view tags from the sub task's overall record. AddViewsFromExternalSource compares the
 * block's inputs with the pin fields set by AddMasksPin and AddPosesPin, so those must run first.
 * UpdateViewTags expects the master record to hold a sub record named after the block.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Tags.Internal;
using Cognex.Designer.Sequences;
using Cognex.VisionPro;
using System.Collections.Generic;
using System.Linq;
using ViDi2;
using ViDi2.VisionPro;
using ViDi2.VisionPro.Records;

namespace Cognex.Designer.DeepLearning.VisionPro
{
    public class VisionProBlockBehavior : IProductSpecificBlockBehavior
    {
        /// <summary>
        /// Suffixes passed to block.UpdatePins when it shows or hides the per-view string and pose
        /// output pins.
        /// </summary>
        private static readonly string StringsPinSuffix = "Strings";
        private static readonly string PosesPinSuffix = "Pose";

        /// <summary>
        /// Set by RegisterResultsTag. ResultsTag and RecordTag both return it, and both are null
        /// before that call.
        /// </summary>
        private DeepLearningTag _recordTag;

        private GenericPin<Cognex.VisionPro.ICogImage> _imageInputPin;
        private GenericPin<Cognex.VisionPro.ICogImage[]> _masksPin;
        private GenericPin<Cognex.VisionPro.CogTransform2DLinear[]> _posesPin;
        /// <summary>
        /// Both pin lists are passed to block.UpdatePins. The Move methods then write one value per
        /// entry, matched to the view at the same index.
        /// </summary>
        private List<GenericPin<Cognex.VisionPro.CogTransform2DLinear>> _poseOutputPins;
        private List<GenericPin<string[]>> _stringsPins;

        public VisionProBlockBehavior()
        {
            ViewTags = new Dictionary<string, DeepLearningViewTags>();
            _poseOutputPins = new List<GenericPin<Cognex.VisionPro.CogTransform2DLinear>>();
            _stringsPins = new List<GenericPin<string[]>>();
            Transform = new SimpleAffineTransform();
        }

        /// <summary>
        /// Gets the tag containing the results of the last run
        /// </summary>
        public Tag ResultsTag => _recordTag;

        public DeepLearningTag RecordTag => _recordTag;

        /// <summary>
        /// Keyed View0, View1 and so on, in the order that qualifying view records are met. Entries
        /// are created on demand, kept across runs, and cleared rather than removed when fewer
        /// views are found.
        /// </summary>
        public IDictionary<string, DeepLearningViewTags> ViewTags { get; }

        /// <summary>
        /// Passed to each view's UpdateTags together with the view region. Defaults to
        /// SimpleAffineTransform.
        /// </summary>
        public IAffineTransform Transform { get; set; }

        /// <summary>
        /// Creates the block's results tag, registers it under the shared results tag name with the
        /// block as owner, and adds it to the host's tags.
        /// </summary>
        public void RegisterResultsTag(DeepLearningBlockBase block)
        {
            _recordTag = new DeepLearningTag(block);
            Host.Register.RegisterComponent(_recordTag, DeepLearningBlockBase.ResultsTagName, block);
            Host.Tags.AddTag(_recordTag);
        }

        /// <summary>
        /// Looks up the block's sub record in the master record by block name. For each view record
        /// whose content is a CogRectangleAffine, it refreshes a numbered view tag set from the
        /// master image and that region. This happens only when the master content is an image and
        /// the block opts in through ICanEnableTransformedRecords.
        /// </summary>
        public void UpdateViewTags(ICogRecord masterRecord, DeepLearningBlockBase block)
        {
            IToolRecord toolRecord = (IToolRecord)masterRecord.SubRecords[block.Name];
            var image = masterRecord.Content as ICogImage;
            int viewCount = 0;
            if (toolRecord != null)
            {
                for (int j = 0; j < toolRecord.SubRecords.Count; ++j)
                {
                    var record = toolRecord.SubRecords[j] as ViDi2.VisionPro.Records.ViewRecord;
                    var viewRegion = record?.Content as CogRectangleAffine;
                    if (viewRegion != null && image != null)
                    {
                        // We want to add query block pins (matches, poses, rects)
                        var transformableBlock = block as ICanEnableTransformedRecords;
                        if (transformableBlock != null && transformableBlock.ShouldDoAffineTransform)
                        {
                            // Named by the running count rather than j, so skipped sub records
                            // leave no gap. For example, records [view, other, view] produce View0
                            // and View1.
                            var viewTagName = $"View{viewCount++}";
                            if (!ViewTags.TryGetValue(viewTagName, out var viewTags))
                            {
                                viewTags = new DeepLearningViewTags(viewTagName, block);
                                ViewTags[viewTagName] = viewTags;
                            }
                            viewTags.UpdateTags(masterRecord, image, viewRegion, Transform);
                        }
                    }
                }
            }
            // i and viewCount advance together, so this clears View{viewCount} through the last
            // key. For example, four tags from an earlier run and one view now clears View1
            // through View3. With no tool record, every tag set is cleared.
            for (int i = viewCount; i < ViewTags.Keys.Count; ++i)
            {
                var viewTagName = $"View{viewCount++}";
                ViewTags[viewTagName].ClearTags();
            }
        }

        /// <summary>
        /// Turns the poses pin, and optionally the masks pin, into views on the block's manual
        /// region of interest for the current image. Each non-null pose becomes one zero-size view.
        /// The mask used is the single mask for every pose, the mask at the pose's index, or none.
        /// </summary>
        public void AddViewsFromExternalSource(DeepLearningBlockBase block)
        {
            // Pins can be externally updated and messing with them will make them not work
            // so ensure they are the same type as the originals
            if(block.Inputs[DeepLearningBlockBase.MasksPinName] != _masksPin ||
                block.Inputs[DeepLearningBlockBase.PosesPinName] != _posesPin)
            {
                throw new System.InvalidOperationException("Mask/Pose pins were modified externally and may no longer hold valid types for VisionPro");
            }

            // Each VisionPro mask is wrapped in the ViDi Image type; a null masks array gives an
            // empty list.
            var masks = new List<IImage>();
            var visionProMasksArray = _masksPin?.Value;
            if (visionProMasksArray != null)
            {
                foreach (var visionProImg in visionProMasksArray)
                {
                    masks.Add(new Image(visionProImg));
                }
            }

            var poses = _posesPin?.Value;
            if (poses != null)
            {
                // manual roi only allows views with size = 0
                var manualRoi = block.Tool.RegionOfInterest as IManualRegionOfInterest;
                int i = 0;
                // Zero or one mask works with any pose count, but more masks must match the pose
                // count exactly. For example, three poses with two masks throws, while three poses
                // with one mask all share it.
                if (masks.Count > 1 && masks.Count != poses.Count())
                {
                    throw new System.ArgumentException("Poses and mask count missmatch");
                }

                CogTransform2DLinear xform;
                // The sub task's image is read as a ViDi2.VisionPro.Image so its underlying
                // CogImage supplies the coordinate space tree.
                var image = block.ParentSubTask.Image as ViDi2.VisionPro.Image;
                var im = image.InternalImage;

                foreach (var pose in poses)
                {
                    // A null pose adds no view but still advances i, which keeps masks aligned
                    // with pose positions. For example, poses [p0, null, p2] use masks 0 and 2.
                    if (pose == null)
                    {
                        i++;
                        continue;
                    }
                    // Composes the image's transform from the selected space "." to pixel space
                    // "#" with the pose, then takes its linear form at the origin. Scaling is set
                    // to 1.0 before the view is added.
                    xform = im.GetTransform("#", ".").ComposeBase(pose).LinearTransform(0, 0);
                    xform.Scaling = 1.0;

                    IImage mask = null;

                    if (masks.Count > 0)
                    {
                        if (masks.Count == 1)
                        {
                            mask = masks[0];
                        }
                        else if (masks.Count > i)
                        {
                            mask = masks[i];
                        }
                    }

                    // one couldn't take advantage of mask/poses relationship w/o defining it explicitly in custom field that somehow sync's with n_views and such
                    manualRoi.AddView(block.CurrentImageName, new ViDi2.Size(0, 0), xform, mask);

                    i++;
                }
            }
            else 
            {
                // We did get the poses pin but it's null
                if (block.UsingPoses)
                {
                    // A null poses pin is an error only when the block uses poses; otherwise no
                    // views are added.
                    throw new System.ArgumentNullException( $"The {DeepLearningBlockBase.PosesPinName} pin is null");
                }
            }
        }

        /// <summary>
        /// Each Add*Pin method stores the pin it creates and adds it to the block's inputs under
        /// the shared pin name. AddViewsFromExternalSource checks the block's inputs against these
        /// stored references.
        /// </summary>
        public void AddImagePin(DeepLearningBlockBase block)
        {
            _imageInputPin = new ImageInputPin<Cognex.VisionPro.ICogImage>()
            {
                Name = DeepLearningBlockBase.ImagePinName,
                Parent = block,
            };
            block.Inputs.Add(DeepLearningBlockBase.ImagePinName, _imageInputPin);
        }
        public void AddMasksPin(DeepLearningBlockBase block)
        {
            _masksPin = new GenericPin<Cognex.VisionPro.ICogImage[]>() 
            { 
                Name = DeepLearningBlockBase.MasksPinName, 
                Parent = block, 
                IsInput = true,
                Type = typeof(Cognex.VisionPro.ICogImage[])
            };
            block.Inputs.Add(DeepLearningBlockBase.MasksPinName, _masksPin);
        }
        public void AddPosesPin(DeepLearningBlockBase block)
        {
            _posesPin = new GenericPin<Cognex.VisionPro.CogTransform2DLinear[]>()
            {
                Name = DeepLearningBlockBase.PosesPinName,
                Parent = block,
                IsInput = true,
                Type = typeof(Cognex.VisionPro.CogTransform2DLinear[])
            };
            block.Inputs.Add(DeepLearningBlockBase.PosesPinName, _posesPin);
        }
        /// <summary>
        /// Shows or hides the per-view pose output pins through the block, using the Pose suffix.
        /// </summary>
        public void UpdateOutputPosePins(bool show, DeepLearningBlockBase block)
        {
            block.UpdatePins(_poseOutputPins, PosesPinSuffix, show);
        }
        /// <summary>
        /// Writes one CogTransform2DLinear to each pose output pin from the view at the same index.
        /// The view pose is inverted, and the output combines the inverted matrix elements with the
        /// offsets read before inversion.
        /// </summary>
        public void MovePosesToOutputPins(ViDi2.IMarking marking)
        {
            for (var idx = 0; idx < _poseOutputPins.Count; idx++)
            {
                // There might be poses based on the first image that aren't in the second so make sure that index exists
                // (example blue tool trained with 3 views, and then only two views can be found in the live image)
                if (idx < marking.Views.Count)
                {
                    var pose = marking.Views[idx].Pose;
                    var offsetX = pose.OffsetX;
                    var offsetY = pose.OffsetY;
                    // Offsets are read before Invert, so the output keeps the original translation
                    // alongside the inverted matrix.
                    pose.Invert();

                    var poseResult = new Cognex.VisionPro.CogTransform2DLinear();
                    poseResult.SetMatrixElementsTranslation(pose.M11, pose.M12, pose.M21, pose.M22, offsetX, offsetY);
                    _poseOutputPins[idx].Value = poseResult;
                }
                else
                {
                    _poseOutputPins[idx].Value = null;
                }
            }
        }
        public void UpdateOutputReadStringsPins(bool show, DeepLearningBlockBase block)
        {
            block.UpdatePins(_stringsPins, StringsPinSuffix, show);
        }
        /// <summary>
        /// Sets each string pin to the FeatureString of every match in the view at the same index,
        /// in match order.
        /// </summary>
        public void MoveReadStringsToOutputPins(ViDi2.IBlueMarking marking)
        {
            for (var idx = 0; idx < _stringsPins.Count; idx++)
            {
                // There might be strings based on the first image that aren't in the second so make sure that index exists
                // (example blue tool trained with 3 views, and then only two views can be found in the live image)
                if (idx < marking.Views.Count)
                {
                    _stringsPins[idx].Value = marking.Views[idx].Matches.Select(match => match.FeatureString).ToArray();
                }
                else
                {
                    _stringsPins[idx].Value = null;
                }
            }
        }
    }
}
