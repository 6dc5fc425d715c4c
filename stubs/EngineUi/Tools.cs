// Stand-in for the engine UI library: the routed tool commands and the contracts of a tool's database views.
using System.Windows.Input;

namespace ViDi2.Training.UI
{
    public static class ToolCommands
    {
        public static readonly RoutedUICommand UpdateParameters = new RoutedUICommand(Properties.Resources.Tool_UpdateParameters, nameof(UpdateParameters), typeof(ToolCommands));
        public static readonly RoutedUICommand Reset = new RoutedUICommand("Reset", nameof(Reset), typeof(ToolCommands));
        public static readonly RoutedUICommand Import = new RoutedUICommand("Import", nameof(Import), typeof(ToolCommands));
        public static readonly RoutedUICommand Export = new RoutedUICommand("Export", nameof(Export), typeof(ToolCommands));
    }

    public interface IDatabaseExplorer
    {
    }

    public interface IViewer
    {
    }

    public interface IDatabaseOverview
    {
    }
}

namespace ViDi2.Training.UI.Properties
{
    public class Resources
    {
        /// <summary>
        /// Fixed English text here; a generated resources class reads it through ResourceManager
        /// for the current culture.
        /// </summary>
        public static string Tool_UpdateParameters => "Update parameters";
    }
}
