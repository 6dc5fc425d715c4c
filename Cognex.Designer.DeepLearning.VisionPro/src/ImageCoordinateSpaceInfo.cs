/*
 * Pairs a pixel-from-root transform with a calibration transform, stored per training image to
 * rebuild its calibrated space.
 */
using Cognex.VisionPro;

namespace Cognex.Designer.DeepLearning.VisionPro
{
    public class ImageCoordinateSpaceInfo
    {
        public ICogTransform2D PixelFromRootTransform { get; set; }
        public ICogTransform2D CalibrationTransform { get; set; }

        public ImageCoordinateSpaceInfo() { }
    } 
}
