// Stand-in for the engine library: the interfaces shared by the training and the runtime side
// (control, workspaces, streams, tools, samples). Each side's interfaces derive from these.
using System;
using System.Collections.Generic;
using System.IO;

namespace ViDi2
{
    public interface IControl : ILicensable, IDisposable
    {
        IWorkspaceCollection Workspaces { get; }

        /// <summary>The GPUs the control can use (none on this machine).</summary>
        IReadOnlyList<ComputeDevice> ComputeDevices { get; }

        Version DotNETWrapperVersion { get; }
        Version CLibraryVersion { get; }
    }

    public interface IWorkspaceCollection
    {
        IList<string> Names { get; }
        IWorkspace this[string name] { get; }
    }

    public interface IWorkspace
    {
        string UniqueName { get; }
        IStreamCollection Streams { get; }
    }

    public interface IStreamCollection
    {
        IList<string> Names { get; }
        int Count { get; }
        IStream this[string name] { get; }
    }

    public interface IStream
    {
        string Name { get; }
        IToolCollection Tools { get; }

        /// <summary>A sample of the image, not yet processed by any tool.</summary>
        ISample CreateSample(IImage image);
    }

    public interface IToolCollection
    {
        /// <summary>Every tool of the stream, parents before their children.</summary>
        IEnumerable<ITool> Descendants { get; }

        /// <summary>The tool of that name anywhere in the tree.</summary>
        ITool this[string name] { get; }
    }

    public interface ITool
    {
        string Name { get; }
        ToolType Type { get; }
        Guid Uuid { get; }
        IToolParameters Parameters { get; }
        IRegionOfInterest RegionOfInterest { get; }
    }

    public interface IRegionOfInterest
    {
        MemoryStream Export();
        void Import(Stream stream);
    }

    public interface IManualRegionOfInterest : IRegionOfInterest
    {
        ManualRegionOfInterestMode Mode { get; set; }

        /// <summary>Removes the views added for that image (or sample) name.</summary>
        void ClearViews(string filename);

        /// <summary>
        /// Adds a view for that image (or sample) name: <paramref name="pose"/> places the view's centre and axes
        /// in the image; a zero size takes the mask's size, or the image's without a mask; mask pixels of 0 are left out.
        /// </summary>
        void AddView(string filename, Size size, Pose pose, IImage mask);
    }

    public interface ISample : IDisposable
    {
        string Name { get; }
        IImage Image { get; }

        /// <summary>The markings computed so far, by tool name.</summary>
        IReadOnlyDictionary<string, IMarking> Markings { get; }

        /// <summary>Computes the tool's marking (and its parents' first when missing); a null tool processes every tool.</summary>
        void Process(ITool tool, List<int> gpus);
    }
}
