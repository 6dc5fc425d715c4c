using Cognex.VisionPro;
using Cognex.VisionPro.ImageProcessing;

namespace Cognex.Designer.DeepLearning.VisionPro
{
    /// <summary>
    /// This transform is used to apply affine transform to image in order to do bilinear interpolation
    /// </summary>
    public class SimpleAffineTransform : IAffineTransform
    {
        private readonly CogAffineTransform _transform = new CogAffineTransform();
        /// <summary>
        /// Resamples the part of the image under the region into a new image, which is returned.
        /// </summary>
        public ICogImage Transform(ICogImage image, CogRectangleAffine region)
        {
            return _transform.Execute(image, region, out ICogImage result);
        }
    }
}
