// Stand-in for the engine library: a stream's database of images and each tool's view of it (the tool's
// markings per image). Filters: "" = every image, "filename='X'" = that image. Sort: "" = the order the
// images were added, "filename" = by name. Summary: counts of images (total, labeled = with a marking of the
// tool, trained = used by the tool's last training) and, per feature name (blue: feature names, green: best-tag
// names), how many labeled / trained images have it; a feature is required once a trained image has it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace ViDi2.Training
{
    public class ViewKey
    {
        public ViewKey(string filename) { Filename = filename; }
        public string Filename { get; }
    }

    public class SortedViewKey : ViewKey
    {
        public SortedViewKey(string filename, int position) : base(filename) { Position = position; }
        /// <summary>Position in the listing it came from.</summary>
        public int Position { get; }
    }

    public interface IDatabase
    {
        /// <summary>Stores a copy of the image; returns its unique file name (the name, made unique with "_N").</summary>
        string AddImage(IImage image, string name);

        /// <summary>A copy of the stored image.</summary>
        IImage GetImage(string filename);

        IList<SortedViewKey> List();
        IList<SortedViewKey> List(string filter, string sortBy, bool ascending);

        void RemoveImages(string filter);

        /// <summary>Computes the markings (of this database's tool, or every tool of the stream) for the matching images.</summary>
        void Process(string filter, bool runInBackground, List<int> gpus);

        /// <summary>The tool's marking of that image; null while it has not been processed.</summary>
        IMarking GetMarking(string filename);

        XmlDocument Summary(string filter);

        event Action<ICollection<SortedViewKey>> ImagesRemoved;
        event Action<ICollection<ViewKey>> Changed;
    }

    public interface IToolDatabase : IDatabase
    {
        ITool Tool { get; }
    }

    public interface IRedDatabase : IToolDatabase { }
    public interface IGreenDatabase : IToolDatabase { }
    public interface IBlueDatabase : IToolDatabase { }

    /// <summary>The stream's database (no tool) or a tool's view of it.</summary>
    internal class Database : IDatabase
    {
        private static readonly Regex FilenameFilter = new Regex(@"^\s*filename\s*=\s*'(.*)'\s*$", RegexOptions.IgnoreCase);

        private readonly TrainingStream _stream;
        private readonly TrainingTool _tool;

        // Held by the stream's database only.
        private readonly object _lock = new object();
        private readonly List<string> _order = new List<string>();
        private readonly Dictionary<string, GrayImage> _images = new Dictionary<string, GrayImage>();
        private readonly Dictionary<Guid, Dictionary<string, IMarking>> _markings = new Dictionary<Guid, Dictionary<string, IMarking>>();
        private Action<ICollection<SortedViewKey>> _imagesRemoved;
        private Action<ICollection<ViewKey>> _changed;

        public Database(TrainingStream stream, TrainingTool tool)
        {
            _stream = stream;
            _tool = tool;
        }

        public static Database For(TrainingStream stream, TrainingTool tool)
        {
            switch (ToolKinds.FamilyOf(tool.Type))
            {
                case ToolFamily.Red: return new RedDatabase(stream, tool);
                case ToolFamily.Green: return new GreenDatabase(stream, tool);
                default: return new BlueDatabase(stream, tool);
            }
        }

        private Database Root => _tool == null ? this : _stream.StreamDatabase;

        public event Action<ICollection<SortedViewKey>> ImagesRemoved
        {
            add { lock (Root._lock) Root._imagesRemoved += value; }
            remove { lock (Root._lock) Root._imagesRemoved -= value; }
        }

        public event Action<ICollection<ViewKey>> Changed
        {
            add { lock (Root._lock) Root._changed += value; }
            remove { lock (Root._lock) Root._changed -= value; }
        }

        public string AddImage(IImage image, string name)
        {
            var copy = GrayImage.CopyOf(image);
            var root = Root;
            string filename;
            lock (root._lock)
            {
                var baseName = string.IsNullOrEmpty(name) ? "image" : name;
                var ext = System.IO.Path.GetExtension(baseName);
                var stem = baseName.Substring(0, baseName.Length - ext.Length);
                filename = baseName;
                for (var i = 1; root._images.ContainsKey(filename); i++) filename = stem + "_" + i + ext;
                root._order.Add(filename);
                root._images[filename] = copy;
            }
            _stream.OnTrainingSetChanged();
            RaiseChanged(new[] { filename });
            return filename;
        }

        public IImage GetImage(string filename)
        {
            var stored = StoredImage(filename);
            return new GrayImage(stored.Width, stored.Height, stored.Pixels);
        }

        public IList<SortedViewKey> List() => List("", "", true);

        public IList<SortedViewKey> List(string filter, string sortBy, bool ascending)
        {
            var files = Select(filter);
            if (string.Equals(sortBy, "filename", StringComparison.OrdinalIgnoreCase)) files = files.OrderBy(f => f, StringComparer.Ordinal).ToList();
            else if (!string.IsNullOrEmpty(sortBy)) throw new InvalidArgumentException($"Cannot sort by '{sortBy}'.");
            if (!ascending) files.Reverse();
            return files.Select((f, i) => new SortedViewKey(f, i)).ToList();
        }

        public void RemoveImages(string filter)
        {
            var root = Root;
            var removed = List(filter, "", true);
            if (removed.Count == 0) return;
            lock (root._lock)
            {
                foreach (var key in removed)
                {
                    root._order.Remove(key.Filename);
                    root._images.Remove(key.Filename);
                    foreach (var m in root._markings.Values) m.Remove(key.Filename);
                }
            }
            _stream.OnTrainingSetChanged();
            Action<ICollection<SortedViewKey>> handler;
            lock (root._lock) handler = root._imagesRemoved;
            handler?.Invoke(removed);
            RaiseChanged(removed.Select(k => k.Filename));
        }

        public void Process(string filter, bool runInBackground, List<int> gpus)
        {
            Helper.CheckDevices(gpus);
            var files = Select(filter);
            var tools = _tool != null ? new List<TrainingTool> { _tool } : _stream.AllTools().ToList();
            foreach (var tool in tools)
            {
                var t = tool;
                t.RunBusy(() =>
                {
                    var start = DateTime.Now;
                    for (var i = 0; i < files.Count; i++)
                    {
                        t.ReportProgress("Processing " + files[i], i, files.Count, start);
                        Compute(t, files[i]);
                    }
                    t.ReportProgress("", files.Count, files.Count, start);
                    RaiseChanged(files);
                }, runInBackground);
            }
        }

        public IMarking GetMarking(string filename)
        {
            if (_tool == null) throw new InvalidOperationException("The stream's database holds no single tool's markings; use a tool's database.");
            StoredImage(filename);
            return Stored(_tool, filename);
        }

        public XmlDocument Summary(string filter)
        {
            var files = Select(filter);
            var tools = _tool != null ? new List<TrainingTool> { _tool } : _stream.AllTools().ToList();
            var labeled = files.Where(f => tools.Any(t => Stored(t, f) != null)).ToList();
            var trained = files.Where(f => tools.Any(t => t.TrainedFiles.Contains(f))).ToList();

            var doc = new XmlDocument();
            var summary = doc.AppendChild(doc.CreateElement("database_summary"));
            var counts = (XmlElement)summary.AppendChild(doc.CreateElement("counts"));
            counts.SetAttribute("total", files.Count.ToString());
            counts.SetAttribute("labeled", labeled.Count.ToString());
            counts.SetAttribute("trained", trained.Count.ToString());
            var metrics = summary.AppendChild(doc.CreateElement("feature_metrics"));
            if (_tool != null)
            {
                var namesOf = labeled.ToDictionary(f => f, f => FeatureNames(Stored(_tool, f)));
                foreach (var name in namesOf.Values.SelectMany(n => n).Distinct().OrderBy(n => n, StringComparer.Ordinal))
                {
                    var feature = (XmlElement)metrics.AppendChild(doc.CreateElement("feature"));
                    var inTrained = trained.Count(f => namesOf.TryGetValue(f, out var n) && n.Contains(name));
                    feature.SetAttribute("name", name);
                    feature.SetAttribute("required", inTrained > 0 ? "true" : "false");
                    feature.SetAttribute("labeled", namesOf.Values.Count(n => n.Contains(name)).ToString());
                    feature.SetAttribute("trained", inTrained.ToString());
                }
            }
            return doc;
        }

        /// <summary>Computes and stores the tool's marking of the image (the parent's first when it has none).</summary>
        internal IMarking Compute(TrainingTool tool, string filename)
        {
            var image = StoredImage(filename);
            var marking = MarkingRules.Compute(tool, image, filename, p => Stored((TrainingTool)p, filename) ?? Compute((TrainingTool)p, filename));
            var root = Root;
            lock (root._lock)
            {
                if (!root._markings.TryGetValue(tool.Uuid, out var byFile)) root._markings[tool.Uuid] = byFile = new Dictionary<string, IMarking>();
                byFile[filename] = marking;
            }
            return marking;
        }

        internal IMarking Stored(TrainingTool tool, string filename)
        {
            var root = Root;
            lock (root._lock)
                return root._markings.TryGetValue(tool.Uuid, out var byFile) && byFile.TryGetValue(filename, out var m) ? m : null;
        }

        internal void CopyMarkings(Guid from, Guid to)
        {
            var root = Root;
            lock (root._lock)
                if (root._markings.TryGetValue(from, out var byFile)) root._markings[to] = new Dictionary<string, IMarking>(byFile);
        }

        internal void DropMarkings(Guid tool)
        {
            var root = Root;
            lock (root._lock) root._markings.Remove(tool);
        }

        internal List<ImageDto> Images()
        {
            var root = Root;
            lock (root._lock) return root._order.Select(f => ImageDto.From(f, root._images[f])).ToList();
        }

        internal void Load(IEnumerable<ImageDto> images)
        {
            lock (_lock)
                foreach (var i in images ?? Enumerable.Empty<ImageDto>())
                {
                    if (!_images.ContainsKey(i.Filename)) _order.Add(i.Filename);
                    _images[i.Filename] = i.ToImage();
                }
        }

        private GrayImage StoredImage(string filename)
        {
            var root = Root;
            lock (root._lock)
                return filename != null && root._images.TryGetValue(filename, out var image) ? image
                    : throw new InvalidArgumentException($"The database has no image '{filename}'.");
        }

        private List<string> Select(string filter)
        {
            var root = Root;
            List<string> all;
            lock (root._lock) all = root._order.ToList();
            if (string.IsNullOrWhiteSpace(filter)) return all;
            var m = FilenameFilter.Match(filter);
            if (!m.Success) throw new InvalidArgumentException($"Unsupported filter '{filter}' (use \"\" or \"filename='name'\").");
            return all.Where(f => f == m.Groups[1].Value).ToList();
        }

        private void RaiseChanged(IEnumerable<string> files)
        {
            Action<ICollection<ViewKey>> handler;
            lock (Root._lock) handler = Root._changed;
            handler?.Invoke(files.Select(f => new ViewKey(f)).ToList());
        }

        private static IEnumerable<string> FeatureNames(IMarking marking)
        {
            switch (marking)
            {
                case IBlueMarking blue: return blue.Views.SelectMany(v => v.Features.Select(f => f.Name)).Distinct().ToList();
                case IGreenMarking green: return green.Views.Where(v => v.BestTag != null).Select(v => v.BestTag.Name).Distinct().ToList();
                default: return new string[0];
            }
        }
    }

    internal class ToolDatabase : Database, IToolDatabase
    {
        public ToolDatabase(TrainingStream stream, TrainingTool tool) : base(stream, tool) { Tool = tool; }
        public ITool Tool { get; }
    }

    internal sealed class RedDatabase : ToolDatabase, IRedDatabase { public RedDatabase(TrainingStream s, TrainingTool t) : base(s, t) { } }
    internal sealed class GreenDatabase : ToolDatabase, IGreenDatabase { public GreenDatabase(TrainingStream s, TrainingTool t) : base(s, t) { } }
    internal sealed class BlueDatabase : ToolDatabase, IBlueDatabase { public BlueDatabase(TrainingStream s, TrainingTool t) : base(s, t) { } }
}
