// Stand-in for the engine library: markings (a tool's results per view), samples, and the rules that
// compute markings from the pixels.
//
// Views. A top-level tool has one view over the whole image (centred pose, image size) unless its manual
// region of interest is in SearchInRect mode and holds views for the image's name; then those views. A child
// tool's views come from its parent's marking: one view per feature of a blue parent (centred on the
// feature, the feature's size, the parent view's axes), else the parent's views. The pixels of a view are
// sampled on its grid (u, v) through its pose (nearest pixel; pixels outside the image or masked out are skipped).
//
// Rules, per view, with m = mean gray of the sampled pixels / 255:
//  - red:   Score = m; Threshold = the tool's learned interval (training sets both ends to the highest
//           training score + 0.01; 0.5 before any training). A view passes when Score < Threshold.Lower.
//  - green: tags "bright" (score m) and "dark" (score 1 - m); BestTag = the higher one, or null when its
//           score is below the tool's Threshold parameter.
//  - blue:  the view's columns (u) whose mean gray >= Threshold parameter * 255 form runs; each run is a
//           feature named by the digit (run width in columns) mod 10, scored by the run's mean / 255, placed at the
//           run's centre (image coordinates) with size (run width, view height). With at least one feature, one
//           match whose FeatureString is the feature names left to right and whose score is their mean score.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViDi2
{
    public interface IMarking
    {
        string ToolName { get; }
        IReadOnlyList<IView> Views { get; }
    }

    public interface IView
    {
        Pose Pose { get; }
        Size Size { get; }
    }

    public interface IRedMarking : IMarking { new IReadOnlyList<IRedView> Views { get; } }

    public interface IRedView : IView
    {
        double Score { get; }
        Interval Threshold { get; }
    }

    public interface IGreenMarking : IMarking { new IReadOnlyList<IGreenView> Views { get; } }

    public interface IGreenView : IView
    {
        ITag BestTag { get; }
        IReadOnlyList<ITag> Tags { get; }
    }

    public interface ITag
    {
        string Name { get; }
        double Score { get; }
    }

    public interface IBlueMarking : IMarking { new IReadOnlyList<IBlueView> Views { get; } }

    public interface IBlueView : IView
    {
        IReadOnlyList<IFeature> Features { get; }
        IReadOnlyList<IMatch> Matches { get; }
    }

    public interface IFeature
    {
        string Name { get; }
        double Score { get; }
        /// <summary>Position in image pixels.</summary>
        double X { get; }
        double Y { get; }
        Size Size { get; }
    }

    public interface IMatch
    {
        string FeatureString { get; }
        double Score { get; }
        IReadOnlyList<IFeature> Features { get; }
    }

    internal class View : IView
    {
        public View(Pose pose, Size size) { Pose = pose; Size = size; }
        public Pose Pose { get; }
        public Size Size { get; }
    }

    internal sealed class RedView : View, IRedView
    {
        public RedView(Pose pose, Size size, double score, Interval threshold) : base(pose, size) { Score = score; Threshold = threshold; }
        public double Score { get; }
        public Interval Threshold { get; }
    }

    internal sealed class GreenView : View, IGreenView
    {
        public GreenView(Pose pose, Size size, IReadOnlyList<ITag> tags, ITag best) : base(pose, size) { Tags = tags; BestTag = best; }
        public ITag BestTag { get; }
        public IReadOnlyList<ITag> Tags { get; }
    }

    internal sealed class BlueView : View, IBlueView
    {
        public BlueView(Pose pose, Size size, IReadOnlyList<IFeature> features, IReadOnlyList<IMatch> matches) : base(pose, size) { Features = features; Matches = matches; }
        public IReadOnlyList<IFeature> Features { get; }
        public IReadOnlyList<IMatch> Matches { get; }
    }

    internal sealed class TagScore : ITag
    {
        public TagScore(string name, double score) { Name = name; Score = score; }
        public string Name { get; }
        public double Score { get; }
    }

    internal sealed class Feature : IFeature
    {
        public Feature(string name, double score, double x, double y, Size size) { Name = name; Score = score; X = x; Y = y; Size = size; }
        public string Name { get; }
        public double Score { get; }
        public double X { get; }
        public double Y { get; }
        public Size Size { get; }
    }

    internal sealed class Match : IMatch
    {
        public Match(IReadOnlyList<IFeature> features)
        {
            Features = features;
            FeatureString = string.Concat(features.Select(f => f.Name));
            Score = features.Count == 0 ? 0 : features.Average(f => f.Score);
        }
        public string FeatureString { get; }
        public double Score { get; }
        public IReadOnlyList<IFeature> Features { get; }
    }

    internal sealed class RedMarking : IRedMarking
    {
        public RedMarking(string toolName, IReadOnlyList<IRedView> views) { ToolName = toolName; Views = views; }
        public string ToolName { get; }
        public IReadOnlyList<IRedView> Views { get; }
        IReadOnlyList<IView> IMarking.Views => Views;
    }

    internal sealed class GreenMarking : IGreenMarking
    {
        public GreenMarking(string toolName, IReadOnlyList<IGreenView> views) { ToolName = toolName; Views = views; }
        public string ToolName { get; }
        public IReadOnlyList<IGreenView> Views { get; }
        IReadOnlyList<IView> IMarking.Views => Views;
    }

    internal sealed class BlueMarking : IBlueMarking
    {
        public BlueMarking(string toolName, IReadOnlyList<IBlueView> views) { ToolName = toolName; Views = views; }
        public string ToolName { get; }
        public IReadOnlyList<IBlueView> Views { get; }
        IReadOnlyList<IView> IMarking.Views => Views;
    }

    /// <summary>A view to compute: placement, size and optional mask.</summary>
    internal sealed class ViewRegion
    {
        public ViewRegion(Pose pose, Size size, GrayImage mask) { Pose = pose; Size = size; Mask = mask; }
        public Pose Pose { get; }
        public Size Size { get; }
        public GrayImage Mask { get; }
    }

    internal static class MarkingRules
    {
        public const double DefaultRedThreshold = 0.5;

        /// <summary>The tool's marking on the image; <paramref name="parentMarking"/> gives the parent's when the tool has one.</summary>
        public static IMarking Compute(ToolNode tool, IImage image, string imageName, Func<ToolNode, IMarking> parentMarking)
        {
            var regions = Regions(tool, image, imageName, parentMarking);
            switch (ToolKinds.FamilyOf(tool.Type))
            {
                case ToolFamily.Red:
                    return new RedMarking(tool.Name, regions.Select(r => (IRedView)new RedView(r.Pose, r.Size, Mean(image, r) / 255.0, tool.RedThreshold)).ToList());
                case ToolFamily.Green:
                    return new GreenMarking(tool.Name, regions.Select(r => Green(image, r, tool.Params.Threshold)).ToList());
                default:
                    return new BlueMarking(tool.Name, regions.Select(r => Blue(image, r, tool.Params.Threshold)).ToList());
            }
        }

        private static List<ViewRegion> Regions(ToolNode tool, IImage image, string imageName, Func<ToolNode, IMarking> parentMarking)
        {
            if (tool.ParentNode != null)
            {
                var parent = parentMarking(tool.ParentNode);
                if (parent is IBlueMarking blue)
                    return blue.Views.SelectMany(v => v.Features.Select(f => new ViewRegion(v.Pose.MovedTo(f.X, f.Y), f.Size, null))).ToList();
                return parent.Views.Select(v => new ViewRegion(v.Pose, v.Size, null)).ToList();
            }
            var manual = tool.Roi.Mode == ManualRegionOfInterestMode.SearchInRect ? tool.Roi.ViewsOf(imageName) : null;
            if (manual != null && manual.Count > 0)
                return manual.Select(r => r.Size.Width > 0 && r.Size.Height > 0 ? r
                    : new ViewRegion(r.Pose, r.Mask != null ? new Size(r.Mask.Width, r.Mask.Height) : new Size(image.Width, image.Height), r.Mask)).ToList();
            return new List<ViewRegion> { new ViewRegion(Pose.Translation(image.Width / 2.0, image.Height / 2.0), new Size(image.Width, image.Height), null) };
        }

        /// <summary>Visits the view's sampled pixels: (u, v) on the view grid and the gray value.</summary>
        private static void Sample(IImage image, ViewRegion r, Action<int, int, byte> visit)
        {
            int w = r.Size.Width, h = r.Size.Height;
            for (var v = 0; v < h; v++)
                for (var u = 0; u < w; u++)
                {
                    if (r.Mask != null && u < r.Mask.Width && v < r.Mask.Height && r.Mask.GetPixel(u, v) == 0) continue;
                    r.Pose.Map(u - w / 2.0 + 0.5, v - h / 2.0 + 0.5, out var x, out var y);
                    int px = (int)Math.Floor(x), py = (int)Math.Floor(y);
                    if (px < 0 || py < 0 || px >= image.Width || py >= image.Height) continue;
                    visit(u, v, image.GetPixel(px, py));
                }
        }

        private static double Mean(IImage image, ViewRegion r)
        {
            long sum = 0, n = 0;
            Sample(image, r, (u, v, g) => { sum += g; n++; });
            return n == 0 ? 0 : (double)sum / n;
        }

        private static IGreenView Green(IImage image, ViewRegion r, double threshold)
        {
            var m = Mean(image, r) / 255.0;
            var tags = new List<ITag> { new TagScore("bright", m), new TagScore("dark", 1 - m) };
            var best = tags.OrderByDescending(t => t.Score).First();
            return new GreenView(r.Pose, r.Size, tags, best.Score >= threshold ? best : null);
        }

        private static IBlueView Blue(IImage image, ViewRegion r, double threshold)
        {
            int w = r.Size.Width, h = r.Size.Height;
            var sums = new long[w];
            var counts = new long[w];
            Sample(image, r, (u, v, g) => { sums[u] += g; counts[u]++; });
            var features = new List<IFeature>();
            for (var u = 0; u < w;)
            {
                if (!Bright(u)) { u++; continue; }
                var start = u;
                long sum = 0, n = 0;
                for (; u < w && Bright(u); u++) { sum += sums[u]; n += counts[u]; }
                var width = u - start;
                r.Pose.Map(start + width / 2.0 - w / 2.0, 0, out var x, out var y);
                features.Add(new Feature((width % 10).ToString(), (double)sum / n / 255.0, x, y, new Size(width, h)));
            }
            var matches = features.Count > 0 ? new List<IMatch> { new Match(features) } : new List<IMatch>();
            return new BlueView(r.Pose, r.Size, features, matches);

            bool Bright(int u) => counts[u] > 0 && (double)sums[u] / counts[u] >= threshold * 255.0;
        }
    }

    /// <summary>A sample: one image run through a stream's tools; the markings are kept by tool name.</summary>
    internal sealed class Sample : ISample
    {
        private static int _counter;
        private readonly Func<IEnumerable<ToolNode>> _streamTools;
        private readonly Dictionary<string, IMarking> _markings = new Dictionary<string, IMarking>();

        public Sample(IImage image, Func<IEnumerable<ToolNode>> streamTools)
        {
            Image = image ?? throw new InvalidArgumentException("The image is null.");
            _streamTools = streamTools;
            Name = "sample" + System.Threading.Interlocked.Increment(ref _counter);
        }

        public string Name { get; }
        public IImage Image { get; }
        public IReadOnlyDictionary<string, IMarking> Markings => _markings;

        public void Process(ITool tool, List<int> gpus)
        {
            Helper.CheckDevices(gpus);
            var tools = _streamTools().ToList();
            if (tool == null)
            {
                foreach (var t in tools) Compute(t);
                return;
            }
            var node = tool as ToolNode;
            if (node == null || !tools.Contains(node)) throw new InvalidArgumentException($"The tool '{tool.Name}' is not a tool of this sample's stream.");
            Compute(node);
        }

        private IMarking Compute(ToolNode tool)
        {
            var marking = MarkingRules.Compute(tool, Image, Name, p => _markings.TryGetValue(p.Name, out var m) ? m : Compute(p));
            _markings[tool.Name] = marking;
            return marking;
        }

        /// <summary>Drops the markings and the views that were added for this sample.</summary>
        public void Dispose()
        {
            _markings.Clear();
            foreach (var t in _streamTools()) t.Roi.ClearViews(Name);
        }
    }
}
