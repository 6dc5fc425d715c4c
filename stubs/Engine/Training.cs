// Stand-in for the engine library: the training side (control, workspaces, streams, tools, training).
// Workspaces are keyed by DisplayName; UniqueName is the name given when it was added (made unique with "_N").
// Save writes "<UniqueName>.vws" (a workspace archive) to the control's WorkspaceDirectory.Path; a new control
// loads every such file there (closed until Open), deleting those whose DisplayName starts with ".deleting".
// Renaming a saved workspace rewrites its file. A tool is trained when Train() ran after its last change
// (parameters, parent, its stream's images); a workspace is ready when every tool in it is trained.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ViDi2.Training
{
    public interface IProgress : INotifyPropertyChanged
    {
        string Description { get; }
        TimeSpan ETA { get; }
        double Value { get; }
        string FuzzyETA { get; }
    }

    public interface IStatus : INotifyPropertyChanged
    {
        bool IsBusy { get; }
        bool IsReady { get; }
        bool NeedsTraining { get; }
        string LastErrorMessage { get; }
    }

    public interface IToolPillObservable : INotifyPropertyChanged
    {
        string Name { get; }
        IProgress Progress { get; }
        IStatus Status { get; }
        string TypeStr { get; }
        IDatabase Database { get; }
    }

    public interface IControl : ViDi2.IControl
    {
        new IWorkspaceCollection Workspaces { get; }
    }

    public interface IWorkspaceCollection : ViDi2.IWorkspaceCollection, IEnumerable<IWorkspace>
    {
        new IWorkspace this[string name] { get; }

        /// <summary>A new, empty and open workspace.</summary>
        IWorkspace Add(string name);

        /// <summary>Imports a workspace archive (see IWorkspace.Export) under that name.</summary>
        IWorkspace Add(string name, Stream archive);

        /// <summary>Removes the workspace and its saved file.</summary>
        void Remove(string name);
    }

    public interface IWorkspace : ViDi2.IWorkspace
    {
        string DisplayName { get; set; }
        bool IsOpen { get; }
        void Open();

        /// <summary>Closes the workspace (kept in memory); the GPU optimization flag has no effect on the CPU.</summary>
        void Close(bool disableOptimization, bool waitForToolTermination);

        /// <summary>Writes the workspace to the control's workspace directory (nothing without a directory).</summary>
        void Save(bool compress);

        /// <summary>A workspace archive: streams, tools (tree, parameters, training), images.</summary>
        MemoryStream Export(bool compress = true);

        /// <summary>A runtime workspace of the trained tools; refused while the workspace is not ready.</summary>
        Stream ExportRuntimeWorkspace();

        bool IsReady { get; }
        IControl Control { get; }
        new IStreamCollection Streams { get; }
    }

    public interface IStreamCollection : ViDi2.IStreamCollection, IEnumerable<IStream>
    {
        new IStream this[string name] { get; }
        IStream Add(string name);
        void Remove(string name);
    }

    public interface IStream : ViDi2.IStream
    {
        new string Name { get; set; }
        Guid Uuid { get; }
        IDatabase Database { get; }
        new IToolCollection Tools { get; }

        /// <summary>A copy of the stream (tools, images) added to the workspace under the new name.</summary>
        IStream Clone(string newName);

        bool IsBusy { get; }
    }

    public interface IToolCollection : ViDi2.IToolCollection, IEnumerable<ITool>
    {
        new IEnumerable<ITool> Descendants { get; }
        new ITool this[string name] { get; }

        /// <summary>A new top-level tool; names are unique in the stream.</summary>
        ITool Add(string name, ToolType type);

        /// <summary>Removes a top-level tool with its children.</summary>
        void Remove(string name);
    }

    public interface IToolChildren : IEnumerable<ITool>
    {
        /// <summary>Removes a child tool with its children.</summary>
        void Remove(string name);
    }

    public interface ITool : ViDi2.ITool, IToolPillObservable
    {
        new string Name { get; set; }
        IToolChildren Children { get; }
        ITool Parent { get; }

        /// <summary>Makes the tool a child of <paramref name="newParent"/>, or a top-level tool for null.</summary>
        void Move(ITool newParent);

        /// <summary>A copy (parameters, region of interest, training, markings; no children) next to this tool.</summary>
        ITool Clone(string name);

        /// <summary>The tool's state (parameters, region of interest, training), for Import.</summary>
        MemoryStream Export();
        void Import(Stream stream);

        /// <summary>Waits for background processing; throws its error.</summary>
        void Wait();

        void Train();
    }

    public interface IRedTool : ITool
    {
        new IRedToolParameters Parameters { get; }
        new IRedDatabase Database { get; }
    }

    public interface IGreenTool : ITool
    {
        new IGreenToolParameters Parameters { get; }
        new IGreenDatabase Database { get; }
    }

    public interface IBlueTool : ITool
    {
        new IBlueToolParameters Parameters { get; }
        new IBlueDatabase Database { get; }
    }

    internal static class EngineVersion
    {
        /// <summary>
        /// Both versions are fixed here. The engine library reports the versions of its installed
        /// wrapper and native library instead.
        /// </summary>
        public static readonly Version Wrapper = new Version(1, 0, 0);
        public static readonly Version Library = new Version(1, 0, 0);
    }

    /// <summary>A control's training workspaces, saved in <c>directory</c> when it is not null.</summary>
    internal sealed class TrainingWorkspaces : IWorkspaceCollection
    {
        private const string DeletingPrefix = ".deleting";
        private readonly object _lock = new object();
        private readonly List<TrainingWorkspace> _items = new List<TrainingWorkspace>();
        private readonly string _directory;

        public TrainingWorkspaces(IControl control, string directory)
        {
            Control = control;
            _directory = directory;
            if (directory == null || !Directory.Exists(directory)) return;
            foreach (var file in Directory.GetFiles(directory, "*.vws"))
            {
                WorkspaceDto dto;
                try
                {
                    using (var fs = File.OpenRead(file)) dto = Archive.Read<WorkspaceDto>(fs);
                }
                catch (InvalidArgumentException)
                {
                    continue;
                }
                if (dto.Kind != Archive.TrainingKind) continue;
                if ((dto.DisplayName ?? "").StartsWith(DeletingPrefix, StringComparison.Ordinal))
                {
                    File.Delete(file);
                    continue;
                }
                _items.Add(new TrainingWorkspace(this, dto.UniqueName, dto.DisplayName, dto, false));
            }
        }

        public IControl Control { get; }

        public IList<string> Names
        {
            get { lock (_lock) return _items.Select(w => w.DisplayName).ToList(); }
        }

        public IWorkspace this[string name]
        {
            get
            {
                lock (_lock)
                    return _items.FirstOrDefault(w => w.DisplayName == name) ?? throw new InvalidArgumentException($"There is no workspace '{name}'.");
            }
        }

        ViDi2.IWorkspace ViDi2.IWorkspaceCollection.this[string name] => this[name];

        public IWorkspace Add(string name) => Add(name, (WorkspaceDto)null);

        public IWorkspace Add(string name, Stream archive)
        {
            var dto = Archive.Read<WorkspaceDto>(archive);
            if (dto.Kind != Archive.TrainingKind) throw new InvalidArgumentException("The stream is not a training workspace archive.");
            return Add(name, dto);
        }

        private IWorkspace Add(string name, WorkspaceDto dto)
        {
            if (string.IsNullOrEmpty(name)) throw new InvalidArgumentException("A workspace needs a name.");
            lock (_lock)
            {
                if (_items.Any(w => w.DisplayName == name)) throw new InvalidArgumentException($"A workspace named '{name}' already exists.");
                var unique = name;
                for (var i = 1; _items.Any(w => w.UniqueName == unique) || (FileOf(unique) != null && File.Exists(FileOf(unique))); i++) unique = name + "_" + i;
                var ws = new TrainingWorkspace(this, unique, name, dto, true);
                _items.Add(ws);
                return ws;
            }
        }

        public void Remove(string name)
        {
            var ws = (TrainingWorkspace)this[name];
            ws.WaitForTools();
            lock (_lock) _items.Remove(ws);
            var file = FileOf(ws.UniqueName);
            if (file != null && File.Exists(file)) File.Delete(file);
        }

        public IEnumerator<IWorkspace> GetEnumerator()
        {
            lock (_lock) return _items.Cast<IWorkspace>().ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal string FileOf(string uniqueName)
        {
            if (_directory == null) return null;
            var safe = string.Concat(uniqueName.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
            return Path.Combine(_directory, safe + ".vws");
        }

        internal void Rename(TrainingWorkspace ws, string newName)
        {
            if (string.IsNullOrEmpty(newName)) throw new InvalidArgumentException("A workspace needs a name.");
            lock (_lock)
                if (_items.Any(w => w != ws && w.DisplayName == newName)) throw new InvalidArgumentException($"A workspace named '{newName}' already exists.");
        }

        internal void WaitForAll()
        {
            foreach (TrainingWorkspace ws in this) ws.WaitForTools();
        }
    }

    internal sealed class TrainingWorkspace : IWorkspace
    {
        private readonly TrainingWorkspaces _owner;
        private readonly TrainingStreams _streams;
        private string _displayName;

        public TrainingWorkspace(TrainingWorkspaces owner, string uniqueName, string displayName, WorkspaceDto dto, bool open)
        {
            _owner = owner;
            UniqueName = uniqueName;
            _displayName = displayName;
            _streams = new TrainingStreams(this);
            foreach (var s in dto?.Streams ?? new List<StreamDto>()) _streams.Attach(TrainingStream.FromDto(this, s, false));
            IsOpen = open;
        }

        public string UniqueName { get; }

        public string DisplayName
        {
            get => _displayName;
            set
            {
                if (value == _displayName) return;
                _owner.Rename(this, value);
                _displayName = value;
                var file = _owner.FileOf(UniqueName);
                if (file != null && File.Exists(file)) Save(false);
            }
        }

        public bool IsOpen { get; private set; }

        public void Open() => IsOpen = true;

        public void Close(bool disableOptimization, bool waitForToolTermination)
        {
            if (waitForToolTermination) WaitForTools();
            IsOpen = false;
        }

        public IStreamCollection Streams => IsOpen ? _streams : throw new InvalidOperationException($"The workspace '{DisplayName}' is not open.");

        ViDi2.IStreamCollection ViDi2.IWorkspace.Streams => Streams;

        public void Save(bool compress)
        {
            var file = _owner.FileOf(UniqueName);
            if (file == null) return;
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, Archive.Write(ToDto(false), compress));
        }

        public MemoryStream Export(bool compress = true) => new MemoryStream(Archive.Write(ToDto(false), compress));

        public Stream ExportRuntimeWorkspace()
        {
            if (!IsReady) throw new InvalidOperationException($"The workspace '{DisplayName}' is not ready: every tool must be trained.");
            return new MemoryStream(Archive.Write(ToDto(true), true));
        }

        public bool IsReady => _streams.All(s => ((TrainingStream)s).AllTools().All(t => t.Status.IsReady));

        public IControl Control => _owner.Control;

        internal void WaitForTools()
        {
            foreach (TrainingStream s in _streams)
                foreach (var t in s.AllTools())
                    try { t.Wait(); } catch (Exception) { }
        }

        private WorkspaceDto ToDto(bool runtime)
        {
            WaitForTools();
            return new WorkspaceDto
            {
                Kind = runtime ? Archive.RuntimeKind : Archive.TrainingKind,
                UniqueName = UniqueName,
                DisplayName = DisplayName,
                Streams = _streams.Select(s => ((TrainingStream)s).ToDto(runtime)).ToList(),
            };
        }
    }

    internal sealed class TrainingStreams : IStreamCollection
    {
        private readonly TrainingWorkspace _workspace;
        private readonly List<TrainingStream> _items = new List<TrainingStream>();

        public TrainingStreams(TrainingWorkspace workspace) { _workspace = workspace; }

        public IList<string> Names { get { lock (_items) return _items.Select(s => s.Name).ToList(); } }
        public int Count { get { lock (_items) return _items.Count; } }

        public IStream this[string name]
        {
            get { lock (_items) return _items.FirstOrDefault(s => s.Name == name) ?? throw new InvalidArgumentException($"There is no stream '{name}'."); }
        }

        ViDi2.IStream ViDi2.IStreamCollection.this[string name] => this[name];

        public IStream Add(string name)
        {
            CheckNewName(name);
            return Attach(new TrainingStream(_workspace, name, Guid.NewGuid()));
        }

        public void Remove(string name)
        {
            var s = (TrainingStream)this[name];
            foreach (var t in s.AllTools()) try { t.Wait(); } catch (Exception) { }
            lock (_items) _items.Remove(s);
        }

        public IEnumerator<IStream> GetEnumerator() { lock (_items) return _items.Cast<IStream>().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal TrainingStream Attach(TrainingStream s)
        {
            lock (_items) _items.Add(s);
            return s;
        }

        internal void CheckNewName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new InvalidArgumentException("A stream needs a name.");
            if (Names.Contains(name)) throw new InvalidArgumentException($"A stream named '{name}' already exists.");
        }
    }

    internal sealed class TrainingStream : IStream
    {
        private readonly TrainingWorkspace _workspace;
        private string _name;

        public TrainingStream(TrainingWorkspace workspace, string name, Guid uuid)
        {
            _workspace = workspace;
            _name = name;
            Uuid = uuid;
            StreamDatabase = new Database(this, null);
            Tools = new TrainingTools(this);
        }

        public string Name
        {
            get => _name;
            set
            {
                if (value == _name) return;
                ((TrainingStreams)_workspace.Streams).CheckNewName(value);
                _name = value;
            }
        }

        public Guid Uuid { get; }
        internal Database StreamDatabase { get; }
        public IDatabase Database => StreamDatabase;
        public IToolCollection Tools { get; }
        ViDi2.IToolCollection ViDi2.IStream.Tools => Tools;
        internal List<TrainingTool> Roots { get; } = new List<TrainingTool>();

        public bool IsBusy => AllTools().Any(t => t.Status.IsBusy);

        public ISample CreateSample(IImage image) => new Sample(image, () => AllTools());

        public IStream Clone(string newName)
        {
            var streams = (TrainingStreams)_workspace.Streams;
            streams.CheckNewName(newName);
            var dto = ToDto(false);
            dto.Name = newName;
            return streams.Attach(FromDto(_workspace, dto, true));
        }

        internal IEnumerable<TrainingTool> AllTools()
        {
            lock (Roots) return Roots.ToList().SelectMany(r => r.Subtree()).Cast<TrainingTool>().ToList();
        }

        internal void CheckNewToolName(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new InvalidArgumentException("A tool needs a name.");
            if (AllTools().Any(t => t.Name == name)) throw new InvalidArgumentException($"A tool named '{name}' already exists in stream '{Name}'.");
        }

        /// <summary>The stream's images changed: every tool needs training again.</summary>
        internal void OnTrainingSetChanged()
        {
            foreach (var t in AllTools()) t.Untrain();
        }

        internal StreamDto ToDto(bool runtime)
        {
            lock (Roots)
                return new StreamDto
                {
                    Name = Name,
                    Uuid = Uuid,
                    Images = runtime ? new List<ImageDto>() : StreamDatabase.Images(),
                    Tools = Roots.Select(t => t.ToDto(runtime, true)).ToList(),
                };
        }

        internal static TrainingStream FromDto(TrainingWorkspace ws, StreamDto dto, bool newIds)
        {
            var s = new TrainingStream(ws, dto.Name, newIds ? Guid.NewGuid() : dto.Uuid);
            s.StreamDatabase.Load(dto.Images);
            foreach (var t in dto.Tools ?? new List<ToolDto>()) s.Roots.Add(TrainingTool.FromDto(s, null, t, newIds));
            return s;
        }
    }

    internal sealed class TrainingTools : IToolCollection
    {
        private readonly TrainingStream _stream;

        public TrainingTools(TrainingStream stream) { _stream = stream; }

        public IEnumerable<ITool> Descendants => _stream.AllTools().Cast<ITool>().ToList();
        IEnumerable<ViDi2.ITool> ViDi2.IToolCollection.Descendants => Descendants;

        public ITool this[string name] =>
            _stream.AllTools().FirstOrDefault(t => t.Name == name) ?? throw new InvalidArgumentException($"There is no tool '{name}' in stream '{_stream.Name}'.");

        ViDi2.ITool ViDi2.IToolCollection.this[string name] => this[name];

        public ITool Add(string name, ToolType type)
        {
            ToolKinds.FamilyOf(type);
            _stream.CheckNewToolName(name);
            var tool = TrainingTool.Create(_stream, name, type, Guid.NewGuid());
            lock (_stream.Roots) _stream.Roots.Add(tool);
            return tool;
        }

        public void Remove(string name)
        {
            TrainingTool tool;
            lock (_stream.Roots) tool = _stream.Roots.FirstOrDefault(t => t.Name == name);
            if (tool == null) throw new InvalidArgumentException($"There is no top-level tool '{name}' in stream '{_stream.Name}'.");
            tool.Detach();
            tool.Discard();
        }

        public IEnumerator<ITool> GetEnumerator() { lock (_stream.Roots) return _stream.Roots.Cast<ITool>().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal sealed class ToolChildren : IToolChildren
    {
        private readonly TrainingTool _tool;

        public ToolChildren(TrainingTool tool) { _tool = tool; }

        public void Remove(string name)
        {
            var child = _tool.ChildNodes.OfType<TrainingTool>().FirstOrDefault(c => c.Name == name)
                ?? throw new InvalidArgumentException($"The tool '{_tool.Name}' has no child '{name}'.");
            child.Detach();
            child.Discard();
        }

        public IEnumerator<ITool> GetEnumerator() { lock (_tool.Stream.Roots) return _tool.ChildNodes.Cast<ITool>().ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    internal abstract class TrainingTool : ToolNode, ITool
    {
        private readonly object _taskLock = new object();
        private readonly ToolStatus _status;
        private readonly ToolProgress _progress = new ToolProgress();
        private Task _task;
        private int _busy;

        protected TrainingTool(TrainingStream stream, string name, ToolType type, Guid uuid) : base(name, type, uuid)
        {
            Stream = stream;
            ToolDatabase = Training.Database.For(stream, this);
            _status = new ToolStatus(this);
            Params.Changed += _ => Untrain();
        }

        public static TrainingTool Create(TrainingStream stream, string name, ToolType type, Guid uuid)
        {
            switch (ToolKinds.FamilyOf(type))
            {
                case ToolFamily.Red: return new RedTool(stream, name, type, uuid);
                case ToolFamily.Green: return new GreenTool(stream, name, type, uuid);
                default: return new BlueTool(stream, name, type, uuid);
            }
        }

        public static TrainingTool FromDto(TrainingStream stream, TrainingTool parent, ToolDto dto, bool newIds)
        {
            var tool = Create(stream, dto.Name, dto.Type, newIds ? Guid.NewGuid() : dto.Uuid);
            tool.LoadState(dto);
            tool.ParentNode = parent;
            foreach (var c in dto.Children ?? new List<ToolDto>()) tool.ChildNodes.Add(FromDto(stream, tool, c, newIds));
            return tool;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal TrainingStream Stream { get; }
        internal Database ToolDatabase { get; }
        internal int BusyCount => _busy;

        public new string Name
        {
            get => base.Name;
            set
            {
                if (value == base.Name) return;
                Stream.CheckNewToolName(value);
                base.Name = value;
                Raise(nameof(Name));
            }
        }

        public IToolChildren Children => new ToolChildren(this);
        public ITool Parent => (ITool)ParentNode;
        public IDatabase Database => ToolDatabase;
        public IProgress Progress => _progress;
        public IStatus Status => _status;
        public string TypeStr => Type.ToString();

        public void Move(ITool newParent)
        {
            var parent = (TrainingTool)newParent;
            if (parent == ParentNode) return;
            if (parent != null && (parent.Stream != Stream || Subtree().Contains(parent)))
                throw new InvalidArgumentException($"The tool '{Name}' cannot be moved under '{parent.Name}'.");
            Detach();
            lock (Stream.Roots)
            {
                ParentNode = parent;
                if (parent == null) Stream.Roots.Add(this); else parent.ChildNodes.Add(this);
            }
            Untrain();
        }

        public ITool Clone(string name)
        {
            Stream.CheckNewToolName(name);
            var clone = Create(Stream, name, Type, Guid.NewGuid());
            clone.LoadState(ToDto(false, false));
            lock (Stream.Roots)
            {
                clone.ParentNode = ParentNode;
                if (ParentNode == null) Stream.Roots.Add(clone); else ParentNode.ChildNodes.Add(clone);
            }
            Stream.StreamDatabase.CopyMarkings(Uuid, clone.Uuid);
            return clone;
        }

        public MemoryStream Export() => new MemoryStream(Archive.Write(ToDto(false, false), false));

        public void Import(Stream stream)
        {
            var dto = Archive.Read<ToolDto>(stream);
            if (dto.Kind != "tool" || ToolKinds.FamilyOf(dto.Type) != ToolKinds.FamilyOf(Type))
                throw new InvalidArgumentException($"The data is not a tool of the kind of '{Name}' ({Type}).");
            LoadState(dto);
            _status.Raise();
        }

        public void Wait()
        {
            Task task;
            lock (_taskLock) task = _task;
            if (task == null) return;
            try
            {
                task.Wait();
            }
            catch (AggregateException e)
            {
                var inner = e.Flatten().InnerExceptions.Last();
                throw inner as Exception ?? new Exception(inner.Message, inner);
            }
            finally
            {
                lock (_taskLock) if (_task == task) _task = null;
            }
        }

        /// <summary>
        /// Training here runs to the end on the calling thread before Train returns, because
        /// RunBusy is given false. The engine library's Train starts training in the background,
        /// and callers follow it with Wait. Code that polls Progress during training sees no
        /// intermediate values from this stub.
        /// </summary>
        public void Train()
        {
            Wait();
            RunBusy(() =>
            {
                var files = ToolDatabase.List().Select(k => k.Filename).ToList();
                if (ToolKinds.FamilyOf(Type) == ToolFamily.Red)
                {
                    var scores = files.SelectMany(f => ((IRedMarking)ToolDatabase.Compute(this, f)).Views.Select(v => v.Score)).ToList();
                    var t = scores.Count == 0 ? MarkingRules.DefaultRedThreshold : scores.Max() + 0.01;
                    RedThreshold = new Interval(t, t);
                    foreach (var f in files) ToolDatabase.Compute(this, f);
                }
                TrainedFiles = new HashSet<string>(files);
                Trained = true;
            }, false);
            _status.Raise();
        }

        internal void Untrain()
        {
            if (!Trained) return;
            Trained = false;
            _status.Raise();
        }

        /// <summary>Runs the work now, or after the earlier background work when <paramref name="background"/> is set.</summary>
        internal void RunBusy(Action work, bool background)
        {
            if (background)
            {
                lock (_taskLock) _task = (_task ?? Task.CompletedTask).ContinueWith(_ => Execute(work), TaskScheduler.Default);
                return;
            }
            Task earlier;
            lock (_taskLock) earlier = _task;
            try { earlier?.Wait(); } catch (AggregateException) { }
            Execute(work);
        }

        private void Execute(Action work)
        {
            System.Threading.Interlocked.Increment(ref _busy);
            _status.Raise();
            try
            {
                work();
            }
            catch (System.Exception e)
            {
                _status.LastErrorMessage = e.Message;
                throw;
            }
            finally
            {
                System.Threading.Interlocked.Decrement(ref _busy);
                _status.Raise();
            }
        }

        internal void ReportProgress(string description, int done, int total, DateTime start)
        {
            var value = total == 0 ? 1.0 : (double)done / total;
            var elapsed = (DateTime.Now - start).TotalSeconds;
            _progress.Update(description, value, value <= 0 ? TimeSpan.MaxValue : TimeSpan.FromSeconds(elapsed / value - elapsed));
        }

        /// <summary>Takes the tool out of its parent's children or the stream's top-level tools.</summary>
        internal void Detach()
        {
            lock (Stream.Roots)
            {
                if (ParentNode == null) Stream.Roots.Remove(this); else ParentNode.ChildNodes.Remove(this);
                ParentNode = null;
            }
        }

        /// <summary>Forgets the markings of the (already detached) tool and its children.</summary>
        internal void Discard()
        {
            foreach (TrainingTool t in Subtree())
            {
                try { t.Wait(); } catch (Exception) { }
                Stream.StreamDatabase.DropMarkings(t.Uuid);
            }
        }

        internal void Raise(string property) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
    }

    internal sealed class RedTool : TrainingTool, IRedTool
    {
        public RedTool(TrainingStream s, string n, ToolType t, Guid u) : base(s, n, t, u) { }
        public IRedToolParameters Parameters => (IRedToolParameters)Params;
        public new IRedDatabase Database => (IRedDatabase)ToolDatabase;
    }

    internal sealed class GreenTool : TrainingTool, IGreenTool
    {
        public GreenTool(TrainingStream s, string n, ToolType t, Guid u) : base(s, n, t, u) { }
        public IGreenToolParameters Parameters => (IGreenToolParameters)Params;
        public new IGreenDatabase Database => (IGreenDatabase)ToolDatabase;
    }

    internal sealed class BlueTool : TrainingTool, IBlueTool
    {
        public BlueTool(TrainingStream s, string n, ToolType t, Guid u) : base(s, n, t, u) { }
        public IBlueToolParameters Parameters => (IBlueToolParameters)Params;
        public new IBlueDatabase Database => (IBlueDatabase)ToolDatabase;
    }

    internal sealed class ToolStatus : IStatus
    {
        private readonly TrainingTool _tool;

        public ToolStatus(TrainingTool tool) { _tool = tool; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsBusy => _tool.BusyCount > 0;
        public bool IsReady => _tool.Trained && !IsBusy;
        public bool NeedsTraining => !_tool.Trained;
        public string LastErrorMessage { get; set; }

        public void Raise()
        {
            foreach (var p in new[] { nameof(IsBusy), nameof(IsReady), nameof(NeedsTraining), nameof(LastErrorMessage) })
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
            _tool.Raise(nameof(TrainingTool.Status));
        }
    }

    internal sealed class ToolProgress : IProgress
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Description { get; private set; } = "";
        public TimeSpan ETA { get; private set; } = TimeSpan.MaxValue;
        public double Value { get; private set; }

        public string FuzzyETA
        {
            get
            {
                var eta = ETA;
                if (eta == TimeSpan.MaxValue) return "estimating the time remaining";
                if (eta.TotalHours >= 1) return Plural((int)eta.TotalHours, "hour");
                if (eta.TotalMinutes >= 1) return Plural((int)eta.TotalMinutes, "minute");
                return Plural((int)Math.Ceiling(eta.TotalSeconds), "second");
            }
        }

        public void Update(string description, double value, TimeSpan eta)
        {
            Description = description;
            Value = value;
            ETA = eta;
            foreach (var p in new[] { nameof(Description), nameof(Value), nameof(ETA), nameof(FuzzyETA) })
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(p));
        }

        private static string Plural(int n, string unit) => $"{n} {unit}{(n == 1 ? "" : "s")} remaining";
    }
}

namespace ViDi2.Training.Local
{
    public class WorkspaceDirectory
    {
        /// <summary>The folder the workspaces are saved in.</summary>
        public string Path { get; set; }
    }

    public class LibraryAccess
    {
        public LibraryAccess(WorkspaceDirectory workspaceDirectory)
        {
            WorkspaceDirectory = workspaceDirectory ?? throw new InvalidArgumentException("The workspace directory is null.");
        }

        internal WorkspaceDirectory WorkspaceDirectory { get; }
    }

    /// <summary>The in-process training control; computes on the CPU.</summary>
    public class Control : IControl
    {
        private readonly TrainingWorkspaces _workspaces;
        private bool _disposed;

        /// <param name="gpus">GPU indices to use (empty or null: all; [-1]: CPU); indices this machine lacks are refused.</param>
        public Control(LibraryAccess libraryAccess, GpuMode gpuMode, List<int> gpus, bool debugLogging)
        {
            if (libraryAccess == null) throw new InvalidArgumentException("The library access is null.");
            Helper.CheckDevices(gpus);
            // gpuMode and debugLogging are only stored. No GPU is prepared and nothing is logged,
            // unlike the engine library's training control, which sets up its GPU computation from
            // these arguments.
            GpuMode = gpuMode;
            DebugLogging = debugLogging;
            _workspaces = new TrainingWorkspaces(this, libraryAccess.WorkspaceDirectory.Path);
        }

        internal GpuMode GpuMode { get; }
        internal bool DebugLogging { get; }
        internal ulong OptimizedGpuMemoryBytes { get; private set; }

        public IWorkspaceCollection Workspaces => _disposed ? throw new InvalidOperationException("The control is disposed.") : _workspaces;
        ViDi2.IWorkspaceCollection ViDi2.IControl.Workspaces => Workspaces;
        public ILicense License => NoLicense.Instance;
        public IReadOnlyList<ComputeDevice> ComputeDevices => Helper.MachineDevices;
        public Version DotNETWrapperVersion => EngineVersion.Wrapper;
        public Version CLibraryVersion => EngineVersion.Library;

        /// <summary>GPU memory kept for optimized tools; recorded (this machine has no GPU to reserve it on).</summary>
        public void OptimizedGPUMemory(ulong bytes) => OptimizedGpuMemoryBytes = bytes;

        public void Dispose()
        {
            if (_disposed) return;
            _workspaces.WaitForAll();
            _disposed = true;
        }
    }
}
