// Stand-in for the engine UI library's services: file dialog and error message box (on WinForms), busy service, the expert-mode and feature-graphics states and their change messages.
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

    /// <summary>The engine UI's file dialog: the WinForms open-file dialog.</summary>
    public sealed class OpenFileDialogService : IOpenFileDialog
    {
        private readonly System.Windows.Forms.OpenFileDialog _dialog = new System.Windows.Forms.OpenFileDialog();
        public string Filter { get => _dialog.Filter; set => _dialog.Filter = value; }
        public string FileName { get => _dialog.FileName; set => _dialog.FileName = value; }
        public System.Windows.Forms.DialogResult ShowDialog() => _dialog.ShowDialog();
    }

    /// <summary>The engine UI's error message box: a WinForms message box.</summary>
    public sealed class ErrorMessageBoxService : IErrorMessageBoxService
    {
        public void Show(string message, string caption) => System.Windows.Forms.MessageBox.Show(message, caption);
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
