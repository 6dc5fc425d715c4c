// Stand-in for the vision library: affine resampling of an image region.
// The region is read in the input's selected space ("."). The output has one pixel per input pixel
// along each side (side length measured in input pixels, rounded, at least 1); its pixel (0, 0)
// corner sits at the region corner (Center - SideX/2 along X - SideY/2 along Y). Each output pixel
// takes the input pixel under its centre (nearest neighbour), 0 outside the input. The output gets
// a copy of the input's spaces (same root, same named spaces, same selected space name) and a
// PixelFromRootTransform for its own pixel grid, so root-space results still map onto it.
using System;

namespace Cognex.VisionPro.ImageProcessing
{
    public class CogAffineTransform
    {
        /// <summary>Returns the resampled image; <paramref name="outputImage"/> receives the same image.</summary>
        public ICogImage Execute(ICogImage inputImage, CogRectangleAffine region, out ICogImage outputImage)
        {
            var input = inputImage as CogImage8Grey ?? throw new ArgumentException("Only 8-bit gray images can be resampled.", nameof(inputImage));
            if (region == null) throw new ArgumentNullException(nameof(region));
            if (!(region.SideXLength > 0) || !(region.SideYLength > 0)) throw new ArgumentException("The region's sides must be positive.", nameof(region));

            // Unit vectors of the region's sides, in the selected space.
            double uxx = Math.Cos(region.Rotation), uxy = Math.Sin(region.Rotation);
            double uyx = -Math.Sin(region.Rotation + region.Skew), uyy = Math.Cos(region.Rotation + region.Skew);
            var pixelFromSelected = CogTransform2DLinear.AsLinear(input.GetTransform("#", "."));
            var width = PixelCount(pixelFromSelected, region.SideXLength * uxx, region.SideXLength * uxy);
            var height = PixelCount(pixelFromSelected, region.SideYLength * uyx, region.SideYLength * uyy);

            double sx = region.SideXLength / width, sy = region.SideYLength / height;
            var selectedFromOutput = new CogTransform2DLinear();
            selectedFromOutput.SetMatrixElementsTranslation(uxx * sx, uyx * sy, uxy * sx, uyy * sy,
                region.CenterX - (uxx * region.SideXLength + uyx * region.SideYLength) / 2,
                region.CenterY - (uxy * region.SideXLength + uyy * region.SideYLength) / 2);
            var inputPixelFromOutput = pixelFromSelected.ComposeBase(selectedFromOutput);

            var output = new CogImage8Grey(width, height) { CoordinateSpaceTree = input.CoordinateSpaceTree.Copy() };
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    inputPixelFromOutput.MapPoint(x + 0.5, y + 0.5, out var ix, out var iy);
                    int px = (int)Math.Floor(ix), py = (int)Math.Floor(iy);
                    if (px >= 0 && px < input.Width && py >= 0 && py < input.Height) output.SetPixel(x, y, input.GetPixel(px, py));
                }
            }
            output.PixelFromRootTransform = selectedFromOutput.Invert().ComposeBase(input.GetTransform(".", "@"));
            outputImage = output;
            return output;
        }

        private static int PixelCount(CogTransform2DLinear pixelFromSelected, double dx, double dy)
        {
            pixelFromSelected.MapPoint(0, 0, out var x0, out var y0);
            pixelFromSelected.MapPoint(dx, dy, out var x1, out var y1);
            return Math.Max(1, (int)Math.Round(Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0))));
        }
    }
}
