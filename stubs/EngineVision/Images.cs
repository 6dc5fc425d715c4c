// Stand-in for the engine library's vision bridge: an engine image over a vision-library image, the way
// back, and manual-ROI views given as vision-library transforms.
using System;
using Cognex.VisionPro;

namespace ViDi2.VisionPro
{
    /// <summary>An engine image reading its pixels from an 8-bit gray vision-library image (pixel space).</summary>
    public class Image : IImage
    {
        private readonly CogImage8Grey _grey;

        public Image(ICogImage image)
        {
            InternalImage = image ?? throw new InvalidArgumentException("The image is null.");
            _grey = image as CogImage8Grey ?? throw new InvalidArgumentException($"Only 8-bit gray images are supported, not {image.GetType().Name}.");
        }

        public ICogImage InternalImage { get; }
        public int Width => _grey.Width;
        public int Height => _grey.Height;
        public byte GetPixel(int x, int y) => _grey.GetPixel(x, y);

        /// <summary>The vision-library image stays with its owner.</summary>
        public void Dispose() { }
    }

    public static class ImageExtensions
    {
        /// <summary>The wrapped vision-library image, or a new 8-bit gray copy of any other engine image.</summary>
        public static ICogImage ToCogImage(this IImage image)
        {
            if (image == null) throw new InvalidArgumentException("The image is null.");
            if (image is Image wrapper) return wrapper.InternalImage;
            var copy = new CogImage8Grey(image.Width, image.Height);
            for (var y = 0; y < image.Height; y++)
                for (var x = 0; x < image.Width; x++)
                    copy.SetPixel(x, y, image.GetPixel(x, y));
            return copy;
        }

        /// <summary>Adds a view whose pose is <paramref name="viewToPixel"/> (view coordinates, centred, to image pixels).</summary>
        public static void AddView(this IManualRegionOfInterest roi, string filename, Size size, CogTransform2DLinear viewToPixel, IImage mask)
        {
            if (roi == null) throw new InvalidArgumentException("The region of interest is null.");
            roi.AddView(filename, size, viewToPixel.ToPose(), mask);
        }

        internal static Pose ToPose(this CogTransform2DLinear t)
        {
            if (t == null) throw new InvalidArgumentException("The transform is null.");
            t.GetMatrixElementsTranslation(out var a, out var b, out var c, out var d, out var tx, out var ty);
            return new Pose(a, b, c, d, tx, ty);
        }

        internal static CogTransform2DLinear ToTransform(this Pose p)
        {
            var t = new CogTransform2DLinear();
            t.SetMatrixElementsTranslation(p.M11, p.M12, p.M21, p.M22, p.OffsetX, p.OffsetY);
            return t;
        }
    }
}
