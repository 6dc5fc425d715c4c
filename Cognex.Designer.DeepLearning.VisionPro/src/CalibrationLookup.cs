using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Cognex.Designer.DeepLearning.VisionPro
{
    /// <summary>
    /// Class to look up calibration information from specific images
    /// </summary>
    public class CalibrationLookup
    {
        /// <summary>
        /// Constructs a new calibration lookup for the specified stream GUID
        /// </summary>
        /// <param name="streamGuid">GUID of the stream for which we hold calibrations</param>
        public CalibrationLookup(Guid streamGuid)
        {
            // Each lookup belongs to one stream; keys are image file names and start with no
            // calibrations.
            StreamGuid = streamGuid;
            Calibrations = new Dictionary<string, ImageCoordinateSpaceInfo>();
        }

        /// <summary>
        /// Constructs a new calibration lookup for the specified stream GUID and calibration values
        /// </summary>
        /// <param name="streamGuid">GUID of the stream for which we hold calibrations</param>
        /// <param name="calibrations">Existing calibration mapping</param>
        [JsonConstructor]
        private CalibrationLookup(Guid streamGuid, Dictionary<string, ImageCoordinateSpaceInfo> calibrations)
        {
            // Used by Json.NET on load, so the stored mapping is adopted as is; a document without
            // it leaves Calibrations null.
            StreamGuid = streamGuid;
            Calibrations = calibrations;
        }

        /// <summary>
        /// Calibrations, mapped from image file name to calibration
        /// </summary>
        [JsonProperty]
        private Dictionary<string, ImageCoordinateSpaceInfo> Calibrations { get; }

        /// <summary>
        /// Guid of the stream associated with this lookup
        /// </summary>
        public Guid StreamGuid { get; }

        /// <summary>
        /// Adds a new calibration.  If another calibration already exists for this image
        /// it will be removed.
        /// </summary>
        /// <param name="imageFileName">Path of the file that this calibration applies to</param>
        /// <param name="calibrationInfo">Calibration</param>
        /// <returns>True if there was no preexisting calibration for target image</returns>
        public bool AddOrReplaceCalibration(string imageFileName, ImageCoordinateSpaceInfo calibrationInfo)
        {
            if (imageFileName == null)
            {
                throw new ArgumentNullException("imageFileName");
            }

            if (calibrationInfo == null)
            {
                throw new ArgumentNullException("calibrationInfo");
            }

            // Checked before the write because the indexer replaces silently, and the caller is
            // told whether the image had no calibration before.
            var isNew = !Calibrations.ContainsKey(imageFileName);
            Calibrations[imageFileName] = calibrationInfo;
            return isNew;
        }

        /// <summary>
        /// Gets calibration information for an image in this lookup if it exists
        /// </summary>
        /// <param name="imageFileName">Name of the image file corresponding to this calibration</param>
        /// <returns>Calibration corresponding to image if it exists, otherwise null</returns>
        public ImageCoordinateSpaceInfo GetCalibrationOrDefault(string imageFileName)
        {
            if (imageFileName == null)
            {
                throw new ArgumentNullException("imageFileName");
            }

            ImageCoordinateSpaceInfo calibration;
            // A missing image gives null rather than an exception, so callers must null-check the
            // result.
            if (Calibrations.TryGetValue(imageFileName, out calibration))
            {
                return calibration;
            }

            return null;
        }

        /// <summary>
        /// Removes calibration for a specific image
        /// </summary>
        /// <param name="imageFileName">File for which calibration should be removed</param>
        /// <returns>True if calibration is found and removed</returns>
        public bool RemoveCalibration(string imageFileName)
        {
            if (imageFileName == null)
            {
                throw new ArgumentNullException("imageFileName");
            }

            // Returns false for an unknown name instead of throwing.
            return Calibrations.Remove(imageFileName);
        }

        /// <summary>
        /// Removes calibrations for all images not specified in the parameter.  This
        /// removes any calibration in the lookup for images not in the list.
        /// </summary>
        /// <param name="imagesToKeep">List of files for which calibrations should be kept</param>
        public void RemoveCalibrationsForImagesNotGiven(IEnumerable<string> imagesToKeep)
        {
            if (imagesToKeep == null)
            {
                throw new ArgumentNullException("imagesToKeep");
            }

            // Keys are copied with ToList first, since removing from a Dictionary while
            // enumerating its Keys would throw. Matching is exact string equality, so a path
            // spelled differently counts as not kept. An empty list removes every calibration.
            var toRemove = Calibrations.Keys.Where(filename => !imagesToKeep.Contains(filename)).ToList();
            foreach (var image in toRemove)
            {
                RemoveCalibration(image);
            }
        }
    }
}
