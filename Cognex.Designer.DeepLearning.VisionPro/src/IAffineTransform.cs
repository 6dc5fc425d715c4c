/*
 * Contract for producing an image from a source image and an affine rectangle region.
 */
using Cognex.VisionPro;
using Cognex.VisionPro.PMAlign;
using Cognex.VisionPro.PMRedLine;
using Cognex.VisionPro.SearchMax;

namespace Cognex.Designer.DeepLearning.VisionPro {
    public interface IAffineTransform {
        ICogImage Transform(ICogImage image, CogRectangleAffine region);
    }
}
