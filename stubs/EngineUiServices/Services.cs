// Stand-in for the engine UI library's services: file dialog, busy and error services, the expert-mode and feature-graphics states and their change messages.
namespace ViDi2.UI
{
    public interface IOpenFileDialog
    {
        string Filter { get; set; }
        string FileName { get; set; }
        System.Windows.Forms.DialogResult ShowDialog();
    }

    public interface IBusyService
    {
        void PrepareForLongRunningOperation(bool showBusyIndicator);
    }

    public interface IErrorMessageBoxService
    {
        void Show(string message, string caption);
    }
}
namespace ViDi2.UI.ViewModels
{
    public interface IExpertModeStateService
    {
        bool IsExpertMode { get; }
    }

    /// <summary>Sent (through the messenger) when expert mode is switched.</summary>
    public class IsExpertModeChangedMessage
    {
        public IsExpertModeChangedMessage(bool isExpertMode) { IsExpertMode = isExpertMode; }
        public bool IsExpertMode { get; }
    }
}

namespace ViDi.NET.UI.Interfaces
{
    public interface IShowNewFeatureGraphicsProvider
    {
        bool ShowNewFeatureGraphics { get; }
    }

    /// <summary>Sent (through the messenger) when the new feature graphics are switched.</summary>
    public class ShowNewFeatureGraphicsChangedMessage
    {
        public ShowNewFeatureGraphicsChangedMessage(bool showNewFeatureGraphics) { ShowNewFeatureGraphics = showNewFeatureGraphics; }
        public bool ShowNewFeatureGraphics { get; }
    }
}
