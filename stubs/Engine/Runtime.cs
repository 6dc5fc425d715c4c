// Stand-in for the engine library: the runtime side. A runtime workspace file is what a training
// workspace's ExportRuntimeWorkspace wrote (its tools, trained, with runtime tool kinds; no images).
// Workspaces are keyed by the name they were added with (their UniqueName).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ViDi2.Runtime
{
    public interface IControl : ViDi2.IControl
    {
        new IWorkspaceCollection Workspaces { get; }
    }

    public interface IWorkspaceCollection : ViDi2.IWorkspaceCollection, IEnumerable<IWorkspace>
    {
        new IWorkspace this[string name] { get; }

        /// <summary>Loads the runtime workspace file under that name.</summary>
        IWorkspace Add(string name, string filePath);

        void Remove(string name);
    }

    public interface IWorkspace : ViDi2.IWorkspace
    {
        new IStreamCollection Streams { get; }
    }

    public interface IStreamCollection : ViDi2.IStreamCollection, IEnumerable<IStream>
    {
        new IStream this[string name] { get; }
    }

    public interface IStream : ViDi2.IStream
    {
        /// <summary>A sample of the image processed by every tool of the stream.</summary>
        ISample Process(IImage image);
    }

    internal sealed class RuntimeWorkspaces : IWorkspaceCollection
    {
        private readonly List<RuntimeWorkspace> _items = new List<RuntimeWorkspace>();

        public IList<string> Names { get { lock (_items) return _items.Select(w => w.UniqueName).ToList(); } }

        public IWorkspace this[string name]
        {
            get { lock (_items) return _items.FirstOrDefault(w => w.UniqueName == name) ?? throw new InvalidArgumentException($"There is no workspace '{name}'."); }
        }

        ViDi2.IWorkspace ViDi2.IWorkspaceCollection.this[string name] => this[name];

        public IWorkspace Add(string name, string filePath)
        {
            if (string.IsNullOrEmpty(name)) throw new InvalidArgumentException("A workspace needs a name.");
            if (filePath == null || !File.Exists(filePath)) throw new InvalidArgumentException($"There is no runtime workspace file '{filePath}'.");
            WorkspaceDto dto;
            using (var fs = File.OpenRead(filePath)) dto = Archive.Read<WorkspaceDto>(fs);
            if (dto.Kind != Archive.RuntimeKind) throw new InvalidArgumentException($"'{filePath}' is not a runtime workspace.");
            lock (_items)
            {
                if (_items.Any(w => w.UniqueName == name)) throw new InvalidArgumentException($"A workspace named '{name}' already exists.");
                var ws = new RuntimeWorkspace(name, dto);
                _items.Add(ws);
                return ws;
            }
        }

        public void Remove(string name)
        {
            var ws = this[name];
            lock (_items) _items.Remove((RuntimeWorkspace)ws);
        }

        public IEnumerator<IWorkspace> GetEnumerator() { lock (_items) return _items.Cast<IWorkspace>().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class RuntimeWorkspace : IWorkspace
    {
        private readonly RuntimeStreams _streams;

        public RuntimeWorkspace(string name, WorkspaceDto dto)
        {
            UniqueName = name;
            _streams = new RuntimeStreams(dto.Streams.Select(s => new RuntimeStream(s)).ToList());
        }

        public string UniqueName { get; }
        public IStreamCollection Streams => _streams;
        ViDi2.IStreamCollection ViDi2.IWorkspace.Streams => _streams;
    }

    internal sealed class RuntimeStreams : IStreamCollection
    {
        private readonly List<RuntimeStream> _items;

        public RuntimeStreams(List<RuntimeStream> items) { _items = items; }

        public IList<string> Names => _items.Select(s => s.Name).ToList();
        public int Count => _items.Count;
        public IStream this[string name] => _items.FirstOrDefault(s => s.Name == name) ?? throw new InvalidArgumentException($"There is no stream '{name}'.");
        ViDi2.IStream ViDi2.IStreamCollection.this[string name] => this[name];
        public IEnumerator<IStream> GetEnumerator() => _items.Cast<IStream>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class RuntimeStream : IStream, ViDi2.IToolCollection
    {
        private readonly List<RuntimeTool> _roots;

        public RuntimeStream(StreamDto dto)
        {
            Name = dto.Name;
            _roots = (dto.Tools ?? new List<ToolDto>()).Select(t => new RuntimeTool(t)).ToList();
        }

        public string Name { get; }
        public ViDi2.IToolCollection Tools => this;
        public IEnumerable<ITool> Descendants => AllTools().Cast<ITool>().ToList();
        public ITool this[string name] => AllTools().FirstOrDefault(t => t.Name == name) ?? throw new InvalidArgumentException($"There is no tool '{name}' in stream '{Name}'.");

        public ISample CreateSample(IImage image) => new Sample(image, AllTools);

        /// <summary>
        /// The image is processed on the calling thread by this stub's CPU computation. The engine
        /// library's runtime instead evaluates the trained tools' networks, on a GPU where one is
        /// set up.
        /// </summary>
        public ISample Process(IImage image)
        {
            var sample = CreateSample(image);
            sample.Process(null, null);
            return sample;
        }

        private IEnumerable<ToolNode> AllTools() => _roots.SelectMany(r => r.Subtree());
    }
}

namespace ViDi2.Runtime.Local
{
    public class LibraryAccess
    {
    }

    /// <summary>The in-process runtime control; computes on the CPU.</summary>
    public class Control : IControl
    {
        private readonly RuntimeWorkspaces _workspaces = new RuntimeWorkspaces();
        private bool _disposed;

        /// <param name="gpus">GPU indices to use (empty or null: all; [-1]: CPU); indices this machine lacks are refused.</param>
        public Control(LibraryAccess libraryAccess, GpuMode gpuMode, List<int> gpus, bool debugLogging, CudaLoadMode cudaLoadMode)
        {
            if (libraryAccess == null) throw new InvalidArgumentException("The library access is null.");
            Helper.CheckDevices(gpus);
            // gpuMode and debugLogging are only stored, and cudaLoadMode is taken but not used. No
            // GPU is prepared and nothing is logged, whereas the engine library's control sets up
            // its GPU computation from these arguments.
            GpuMode = gpuMode;
            DebugLogging = debugLogging;
        }

        internal GpuMode GpuMode { get; }
        internal bool DebugLogging { get; }
        internal ulong OptimizedGpuMemoryBytes { get; private set; }

        public IWorkspaceCollection Workspaces => _disposed ? throw new InvalidOperationException("The control is disposed.") : _workspaces;
        ViDi2.IWorkspaceCollection ViDi2.IControl.Workspaces => Workspaces;
        public ILicense License => NoLicense.Instance;
        public IReadOnlyList<ComputeDevice> ComputeDevices => Helper.MachineDevices;
        public Version DotNETWrapperVersion => Training.EngineVersion.Wrapper;
        public Version CLibraryVersion => Training.EngineVersion.Library;

        /// <summary>GPU memory kept for optimized tools; recorded (this machine has no GPU to reserve it on).</summary>
        public void OptimizedGPUMemory(ulong bytes) => OptimizedGpuMemoryBytes = bytes;

        public void Dispose() => _disposed = true;
    }
}
