// Stand-in for the engine library: images (8-bit gray, read pixel by pixel) and the image factory.
using System;

namespace ViDi2
{
    public interface IImage : IDisposable
    {
        int Width { get; }
        int Height { get; }

        /// <summary>The 8-bit gray value of pixel (x, y), x to the right and y down from the top-left.</summary>
        byte GetPixel(int x, int y);
    }

    public interface IImageFactory
    {
        IImage Create(int width, int height, byte[] pixels);
    }

    /// <summary>An in-memory 8-bit gray image, row-major; the engine stores and returns these.</summary>
    public class GrayImage : IImage
    {
        private byte[] _pixels;

        public GrayImage(int width, int height) : this(width, height, null) { }

        /// <summary><paramref name="pixels"/> (width*height bytes, row by row) is copied; null gives a black image.</summary>
        public GrayImage(int width, int height, byte[] pixels)
        {
            if (width < 0 || height < 0) throw new InvalidArgumentException("Image sizes cannot be negative.");
            if (pixels != null && pixels.Length != width * height) throw new InvalidArgumentException("The pixel count does not match the image size.");
            Width = width;
            Height = height;
            _pixels = pixels != null ? (byte[])pixels.Clone() : new byte[width * height];
        }

        public int Width { get; }
        public int Height { get; }

        public byte GetPixel(int x, int y) => Pixels[Index(x, y)];

        public void SetPixel(int x, int y, byte value) => Pixels[Index(x, y)] = value;

        public void Dispose() => _pixels = null;

        internal byte[] Pixels => _pixels ?? throw new ObjectDisposedException(nameof(GrayImage));

        /// <summary>A copy of any image's pixels.</summary>
        internal static GrayImage CopyOf(IImage image)
        {
            if (image == null) throw new InvalidArgumentException("The image is null.");
            var copy = new GrayImage(image.Width, image.Height);
            for (var y = 0; y < image.Height; y++)
                for (var x = 0; x < image.Width; x++)
                    copy._pixels[y * image.Width + x] = image.GetPixel(x, y);
            return copy;
        }

        private int Index(int x, int y)
        {
            if (x < 0 || y < 0 || x >= Width || y >= Height) throw new InvalidArgumentException($"Pixel ({x}, {y}) is outside the {Width}x{Height} image.");
            return y * Width + x;
        }
    }

    internal sealed class GrayImageFactory : IImageFactory
    {
        public IImage Create(int width, int height, byte[] pixels) => new GrayImage(width, height, pixels);
    }
}

namespace ViDi2.UI
{
    /// <summary>Only its image factory is part of this stand-in.</summary>
    public static class WpfImage
    {
        public static IImageFactory Factory { get; } = new GrayImageFactory();
    }
}
