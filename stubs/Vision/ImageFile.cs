// Stand-in for the vision library: image database files.
// File format (little-endian): the 4 ASCII bytes "IDB1", an int32 image count, then per image an
// int32 width, an int32 height and width*height bytes of 8-bit gray pixels, row by row from the top.
// Coordinate spaces are not stored: images read back have the default spaces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Cognex.VisionPro.ImageFile
{
    public enum CogImageFileModeConstants
    {
        Read,
        /// <summary>Creates (or overwrites) the file; appended images are written on Close or Dispose.</summary>
        Write,
    }

    public class CogImageFileCDB : IDisposable
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("IDB1");
        private readonly List<CogImage8Grey> _images = new List<CogImage8Grey>();
        private string _writePath;

        public int Count => _images.Count;

        public ICogImage this[int index] => _images[index];

        public void Open(string path, CogImageFileModeConstants mode)
        {
            Close();
            if (mode == CogImageFileModeConstants.Write)
            {
                File.WriteAllBytes(path, new byte[0]);
                _writePath = path;
                return;
            }
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                var magic = reader.ReadBytes(Magic.Length);
                if (Encoding.ASCII.GetString(magic) != "IDB1") throw new InvalidDataException($"'{path}' is not an image database file.");
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    int width = reader.ReadInt32(), height = reader.ReadInt32();
                    var pixels = reader.ReadBytes(checked(width * height));
                    if (pixels.Length != width * height) throw new InvalidDataException($"'{path}' ends inside image {i}.");
                    var image = new CogImage8Grey(width, height);
                    for (var y = 0; y < height; y++)
                        for (var x = 0; x < width; x++)
                            image.SetPixel(x, y, pixels[y * width + x]);
                    _images.Add(image);
                }
            }
        }

        public void Append(ICogImage image)
        {
            if (_writePath == null) throw new InvalidOperationException("The file is not open for writing.");
            _images.Add(image as CogImage8Grey ?? throw new ArgumentException("Only 8-bit gray images can be stored.", nameof(image)));
        }

        public void Close()
        {
            if (_writePath != null)
            {
                using (var writer = new BinaryWriter(File.Create(_writePath)))
                {
                    writer.Write(Magic);
                    writer.Write(_images.Count);
                    foreach (var image in _images)
                    {
                        writer.Write(image.Width);
                        writer.Write(image.Height);
                        for (var y = 0; y < image.Height; y++)
                            for (var x = 0; x < image.Width; x++)
                                writer.Write(image.GetPixel(x, y));
                    }
                }
                _writePath = null;
            }
            _images.Clear();
        }

        public void Dispose() => Close();
    }
}
