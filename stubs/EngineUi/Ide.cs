// Stand-in for the engine UI library: the dialogs and the sample viewer that the plug-in's IDE uses.
using System.Windows;
using System.Windows.Controls;

namespace ViDi2.UI
{
    /// <summary>The engine's about box; its DataContext is a control, whose versions it shows.</summary>
    public class AboutDialog : Window { }

    /// <summary>Shows a sample's marking of a tool, in one view (-1: all).</summary>
    public class SampleViewer : Control
    {
        public string ToolName { get; set; }
        public int ViewIndex { get; set; }
        public ISample Sample { get; set; }
    }
}

namespace ViDi.NET.UI
{
    /// <summary>Tells that a document (the offline documentation) was not found.</summary>
    public class DocumentMessageDialog : Window { }
}
