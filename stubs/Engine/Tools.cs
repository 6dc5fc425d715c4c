// Stand-in for the engine library: tool kinds, tool parameters, manual regions of interest and the tool
// node shared by training and runtime tools.
//
// ToolType values (0 stays unnamed), the marking each kind makes, and the kind a runtime workspace exported
// from a training workspace gives the tool (Training IWorkspace.ExportRuntimeWorkspace):
//   Red = 1                -> IRedMarking    -> AnomalyDetection
//   RedCheck = 2           -> IRedMarking    -> AnomalyDetection
//   Green = 3              -> IGreenMarking  -> Classifier
//   GreenLocalize = 4      -> IGreenMarking  -> Classifier
//   Blue = 5               -> IBlueMarking   -> Locator
//   BlueRead = 6           -> IBlueMarking   -> Locator
//   Marking = 7            -> IBlueMarking   -> Marking   (a marking tool marks features, so the blue family)
//   Classifier = 8         -> IGreenMarking  -> Classifier
//   FailClassifier = 9     -> IGreenMarking  -> FailClassifier
//   AnomalyDetection = 10  -> IRedMarking    -> AnomalyDetection
//   ClassifierWithHeatmap = 11 -> IRedMarking -> ClassifierWithHeatmap
//   Locator = 12           -> IBlueMarking   -> Locator
//   LocatorWithHeatmap = 13 -> IBlueMarking  -> LocatorWithHeatmap
//   Segmenter = 14         -> IRedMarking    -> Segmenter
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ViDi2
{
    public enum ToolType
    {
        Red = 1,
        RedCheck,
        Green,
        GreenLocalize,
        Blue,
        BlueRead,
        Marking,
        Classifier,
        FailClassifier,
        AnomalyDetection,
        ClassifierWithHeatmap,
        Locator,
        LocatorWithHeatmap,
        Segmenter,
    }

    internal enum ToolFamily { Red, Green, Blue }

    internal static class ToolKinds
    {
        public static ToolFamily FamilyOf(ToolType type)
        {
            switch (type)
            {
                case ToolType.Red: case ToolType.RedCheck: case ToolType.AnomalyDetection:
                case ToolType.ClassifierWithHeatmap: case ToolType.Segmenter:
                    return ToolFamily.Red;
                case ToolType.Green: case ToolType.GreenLocalize: case ToolType.Classifier: case ToolType.FailClassifier:
                    return ToolFamily.Green;
                case ToolType.Blue: case ToolType.BlueRead: case ToolType.Marking: case ToolType.Locator: case ToolType.LocatorWithHeatmap:
                    return ToolFamily.Blue;
                default:
                    throw new InvalidArgumentException($"'{type}' is not a tool type.");
            }
        }

        public static ToolType RuntimeKindOf(ToolType type)
        {
            switch (type)
            {
                case ToolType.Red: case ToolType.RedCheck: return ToolType.AnomalyDetection;
                case ToolType.Green: case ToolType.GreenLocalize: return ToolType.Classifier;
                case ToolType.Blue: case ToolType.BlueRead: return ToolType.Locator;
                default: return type;
            }
        }
    }

    public interface IToolParameters
    {
        /// <summary>Raised with the parameter's name when a value changes.</summary>
        event Action<string> Changed;
    }

    public interface IRedToolParameters : IToolParameters
    {
        /// <summary>Region filter as a json string; kept, not applied by this engine.</summary>
        string RegionFilter { get; set; }
        double SamplingDensity { get; set; }
        int SamplingIterations { get; set; }
        bool SimpleRegions { get; set; }
        bool Supervised { get; set; }
    }

    public interface IGreenToolParameters : IToolParameters
    {
        double SamplingDensity { get; set; }
        /// <summary>Minimum best-tag score.</summary>
        double Threshold { get; set; }
    }

    public interface IBlueToolParameters : IToolParameters
    {
        double Precision { get; set; }
        double SamplingDensity { get; set; }
        /// <summary>Minimum column brightness (0..1) of a feature.</summary>
        double Threshold { get; set; }
    }

    /// <summary>Every parameter value of a tool (each kind shows its own).</summary>
    internal sealed class ParameterSet
    {
        public string RegionFilter = "";
        public double SamplingDensity = 1.0;
        public int SamplingIterations = 1;
        public bool SimpleRegions;
        public bool Supervised;
        public double Threshold = 0.5;
        public double Precision = 1.0;

        public ParameterSet Copy() => (ParameterSet)MemberwiseClone();
    }

    internal class ToolParameters : IToolParameters
    {
        public event Action<string> Changed;

        public ParameterSet Values { get; private set; } = new ParameterSet();

        public static ToolParameters For(ToolType type)
        {
            switch (ToolKinds.FamilyOf(type))
            {
                case ToolFamily.Red: return new RedParameters();
                case ToolFamily.Green: return new GreenParameters();
                default: return new BlueParameters();
            }
        }

        public void Load(ParameterSet values)
        {
            Values = (values ?? new ParameterSet()).Copy();
            Changed?.Invoke("*");
        }

        public double SamplingDensity { get => Values.SamplingDensity; set => Set(ref Values.SamplingDensity, value, nameof(SamplingDensity)); }
        public double Threshold { get => Values.Threshold; set => Set(ref Values.Threshold, value, nameof(Threshold)); }

        protected void Set<T>(ref T field, T value, string name)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            Changed?.Invoke(name);
        }
    }

    internal sealed class RedParameters : ToolParameters, IRedToolParameters
    {
        public string RegionFilter { get => Values.RegionFilter; set => Set(ref Values.RegionFilter, value, nameof(RegionFilter)); }
        public int SamplingIterations { get => Values.SamplingIterations; set => Set(ref Values.SamplingIterations, value, nameof(SamplingIterations)); }
        public bool SimpleRegions { get => Values.SimpleRegions; set => Set(ref Values.SimpleRegions, value, nameof(SimpleRegions)); }
        public bool Supervised { get => Values.Supervised; set => Set(ref Values.Supervised, value, nameof(Supervised)); }
    }

    internal sealed class GreenParameters : ToolParameters, IGreenToolParameters { }

    internal sealed class BlueParameters : ToolParameters, IBlueToolParameters
    {
        public double Precision { get => Values.Precision; set => Set(ref Values.Precision, value, nameof(Precision)); }
    }

    /// <summary>A tool's manual region of interest: a mode and the views added per image (or sample) name.</summary>
    internal sealed class ManualRegionOfInterest : IManualRegionOfInterest
    {
        private readonly object _lock = new object();
        private Dictionary<string, List<ViewRegion>> _views = new Dictionary<string, List<ViewRegion>>();

        public ManualRegionOfInterestMode Mode { get; set; }

        public void ClearViews(string filename)
        {
            lock (_lock) _views.Remove(filename ?? "");
        }

        public void AddView(string filename, Size size, Pose pose, IImage mask)
        {
            if (size.Width < 0 || size.Height < 0) throw new InvalidArgumentException("View sizes cannot be negative.");
            var region = new ViewRegion(pose, size, mask == null ? null : GrayImage.CopyOf(mask));
            lock (_lock)
            {
                if (!_views.TryGetValue(filename ?? "", out var list)) _views[filename ?? ""] = list = new List<ViewRegion>();
                list.Add(region);
            }
        }

        public List<ViewRegion> ViewsOf(string filename)
        {
            lock (_lock) return _views.TryGetValue(filename ?? "", out var list) ? list.ToList() : null;
        }

        public MemoryStream Export() => new MemoryStream(Archive.Write(ToDto(true), false));

        public void Import(Stream stream) => Load(Archive.Read<RoiDto>(stream));

        public RoiDto ToDto(bool withViews)
        {
            lock (_lock)
                return new RoiDto
                {
                    Mode = Mode,
                    Views = withViews ? _views.ToDictionary(p => p.Key, p => p.Value.Select(ViewDto.From).ToList()) : new Dictionary<string, List<ViewDto>>(),
                };
        }

        public void Load(RoiDto dto)
        {
            if (dto == null) return;
            lock (_lock)
            {
                Mode = dto.Mode;
                _views = (dto.Views ?? new Dictionary<string, List<ViewDto>>()).ToDictionary(p => p.Key, p => p.Value.Select(v => v.ToRegion()).ToList());
            }
        }
    }

    /// <summary>The tool state shared by training and runtime tools.</summary>
    internal abstract class ToolNode : ITool
    {
        protected ToolNode(string name, ToolType type, Guid uuid)
        {
            Name = name;
            Type = type;
            Uuid = uuid;
            Params = ToolParameters.For(type);
        }

        public string Name { get; set; }
        public ToolType Type { get; }
        public Guid Uuid { get; }
        public ToolParameters Params { get; }
        public ManualRegionOfInterest Roi { get; } = new ManualRegionOfInterest();
        public ToolNode ParentNode { get; set; }
        public List<ToolNode> ChildNodes { get; } = new List<ToolNode>();

        public bool Trained { get; set; }
        public Interval RedThreshold { get; set; } = new Interval(MarkingRules.DefaultRedThreshold, MarkingRules.DefaultRedThreshold);
        public HashSet<string> TrainedFiles { get; set; } = new HashSet<string>();

        IToolParameters ITool.Parameters => Params;
        IRegionOfInterest ITool.RegionOfInterest => Roi;

        /// <summary>This tool then its descendants, parents first.</summary>
        public IEnumerable<ToolNode> Subtree() => new[] { this }.Concat(ChildNodes.ToList().SelectMany(c => c.Subtree()));

        public ToolDto ToDto(bool runtime, bool withChildren) => new ToolDto
        {
            Name = Name,
            Type = runtime ? ToolKinds.RuntimeKindOf(Type) : Type,
            Uuid = Uuid,
            Parameters = Params.Values.Copy(),
            Roi = Roi.ToDto(!runtime),
            Trained = Trained,
            RedLower = RedThreshold.Lower,
            RedUpper = RedThreshold.Upper,
            TrainedFiles = runtime ? new List<string>() : TrainedFiles.ToList(),
            Children = withChildren ? ChildNodes.Select(c => c.ToDto(runtime, true)).ToList() : new List<ToolDto>(),
        };

        /// <summary>Takes the saved state (not name, kind, id or children).</summary>
        public void LoadState(ToolDto dto)
        {
            Params.Load(dto.Parameters);
            Roi.Load(dto.Roi);
            RedThreshold = new Interval(dto.RedLower, dto.RedUpper);
            TrainedFiles = new HashSet<string>(dto.TrainedFiles ?? new List<string>());
            Trained = dto.Trained;
        }
    }

    /// <summary>A tool of a runtime workspace.</summary>
    internal sealed class RuntimeTool : ToolNode
    {
        public RuntimeTool(ToolDto dto) : base(dto.Name, dto.Type, dto.Uuid)
        {
            LoadState(dto);
            foreach (var c in dto.Children ?? new List<ToolDto>())
                ChildNodes.Add(new RuntimeTool(c) { ParentNode = this });
        }
    }
}
