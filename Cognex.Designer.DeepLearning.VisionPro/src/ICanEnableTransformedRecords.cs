/*
 * Settable flag telling implementers whether to perform an affine transform.
 */
namespace Cognex.Designer.DeepLearning.VisionPro
{
    public interface ICanEnableTransformedRecords
    {
        bool ShouldDoAffineTransform { get; set; }
    }
}
