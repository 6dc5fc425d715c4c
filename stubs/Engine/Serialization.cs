// Stand-in for the engine library: the file and stream formats (workspace archives, runtime workspaces,
// saved workspaces, exported tools and regions of interest). Each is UTF-8 json, optionally gzip-compressed;
// readers accept both.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace ViDi2
{
    internal static class Archive
    {
        public const string TrainingKind = "training-workspace";
        public const string RuntimeKind = "runtime-workspace";

        public static byte[] Write(object dto, bool compress)
        {
            var json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(dto));
            if (!compress) return json;
            using (var ms = new MemoryStream())
            {
                using (var gz = new GZipStream(ms, CompressionMode.Compress, true)) gz.Write(json, 0, json.Length);
                return ms.ToArray();
            }
        }

        public static T Read<T>(Stream stream)
        {
            if (stream == null) throw new InvalidArgumentException("The stream is null.");
            var bytes = stream.ToArray();
            try
            {
                if (bytes.Length > 1 && bytes[0] == 0x1F && bytes[1] == 0x8B)
                    using (var gz = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
                        bytes = gz.ToArray();
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes)) ?? throw new InvalidArgumentException("The data is empty.");
            }
            catch (System.Exception e) when (e is JsonException || e is InvalidDataException || e is DecoderFallbackException)
            {
                throw new InvalidArgumentException("The data is not in the engine's format: " + e.Message);
            }
        }
    }

    internal sealed class WorkspaceDto
    {
        public string Kind;
        public string UniqueName;
        public string DisplayName;
        public List<StreamDto> Streams = new List<StreamDto>();
    }

    internal sealed class StreamDto
    {
        public string Name;
        public Guid Uuid;
        public List<ImageDto> Images = new List<ImageDto>();
        public List<ToolDto> Tools = new List<ToolDto>();
    }

    internal sealed class ImageDto
    {
        public string Filename;
        public int Width;
        public int Height;
        public byte[] Pixels;

        public static ImageDto From(string filename, GrayImage image) =>
            new ImageDto { Filename = filename, Width = image.Width, Height = image.Height, Pixels = image.Pixels };

        public GrayImage ToImage() => new GrayImage(Width, Height, Pixels);
    }

    internal sealed class ToolDto
    {
        public string Kind = "tool";
        public string Name;
        public ToolType Type;
        public Guid Uuid;
        public ParameterSet Parameters;
        public RoiDto Roi;
        public bool Trained;
        public double RedLower;
        public double RedUpper;
        public List<string> TrainedFiles = new List<string>();
        public List<ToolDto> Children = new List<ToolDto>();
    }

    internal sealed class RoiDto
    {
        public ManualRegionOfInterestMode Mode;
        public Dictionary<string, List<ViewDto>> Views = new Dictionary<string, List<ViewDto>>();
    }

    internal sealed class ViewDto
    {
        public double M11, M12, M21, M22, OffsetX, OffsetY;
        public int Width, Height;
        public ImageDto Mask;

        public static ViewDto From(ViewRegion r) => new ViewDto
        {
            M11 = r.Pose.M11, M12 = r.Pose.M12, M21 = r.Pose.M21, M22 = r.Pose.M22, OffsetX = r.Pose.OffsetX, OffsetY = r.Pose.OffsetY,
            Width = r.Size.Width, Height = r.Size.Height,
            Mask = r.Mask == null ? null : ImageDto.From(null, r.Mask),
        };

        public ViewRegion ToRegion() => new ViewRegion(new Pose(M11, M12, M21, M22, OffsetX, OffsetY), new Size(Width, Height), Mask?.ToImage());
    }
}
