// Stand-in for the host IDE's WPF library: icons, the window manager, message boxes, the unsaved-changes question and event pumping.
using System;
using System.Composition;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace Cognex.Designer.IDE.Internal
{
    /// <summary>The explorer icon of a node of type T.</summary>
    public interface IIconProvider<T>
    {
        object Subject { get; set; }
        ImageSource GetIcon();
    }

    public static class WpfApplication
    {
        /// <summary>Runs the UI work queued so far.</summary>
        public static void DoEvents() => Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
    }
}

namespace Cognex.Designer.IDE.Internal.Windows
{
    public enum SaveDialogResult { Save, DontSave, Cancel }

    public static class UnsavedChangesDialog
    {
        public static SaveDialogResult ShowUnsavedChanges(string title)
        {
            var answer = MessageBox.Show("Save the changes of " + title + "?", title, MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
            return answer == MessageBoxResult.Yes ? SaveDialogResult.Save : answer == MessageBoxResult.No ? SaveDialogResult.DontSave : SaveDialogResult.Cancel;
        }
    }
}

namespace Cognex.Designer.UI.Utils
{
    /// <summary>Shows windows centred on the main window.</summary>
    [Export(typeof(IWindowManager))]
    [Shared]
    public class WindowManager : IWindowManager
    {
        public bool? ShowCenteredDialog(object window)
        {
            Center((Window)window);
            return ((Window)window).ShowDialog();
        }

        public void ShowCentered(object window)
        {
            Center((Window)window);
            ((Window)window).Show();
        }

        /// <summary>Takes the window as object, so that no member of this class names a WPF type (it loads where WPF is missing).</summary>
        private static void Center(object window)
        {
            var w = (Window)window;
            w.Owner = Application.Current?.MainWindow;
            w.WindowStartupLocation = w.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
        }
    }

    public static class MessageBoxHelper
    {
        public static void ShowError(string message, string caption) => MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        public static void ShowInformation(string message, string caption) => MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
