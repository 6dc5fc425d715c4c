// Stand-in for the host IDE's SDK: application components, error search, the application's shutdown events, modes and the small UI helpers without WPF.
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Cognex.Designer.Core;

namespace Cognex.Designer.Core
{
    /// <summary>A component of the application itself (not of the project).</summary>
    public abstract class ApplicationComponent : IApplicationComponent
    {
        public ComponentHandle Handle { get; protected set; }
        public virtual void Adding() { }
        public virtual void Added() { }
        public virtual void Removing() { }
        public virtual void Removed() { }
    }

    /// <summary>One line of the host's error list.</summary>
    public class ErrorInformation
    {
        public ErrorInformation(string source, string message, string componentName, bool markInExplorer)
        {
            Source = source; Message = message; ComponentName = componentName; MarkInExplorer = markInExplorer;
        }
        public string Source { get; }
        public string Message { get; }
        public string ComponentName { get; }
        public bool MarkInExplorer { get; }
    }

    public class TagSearchReference { }
}

namespace Cognex.Designer.Core.Internal
{
    public interface IHostApplication
    {
        /// <summary>The user asked to quit; a handler may cancel.</summary>
        event CancelEventHandler ApplicationShutdownInitiated;
        event EventHandler ApplicationShuttingDown;
    }
}

namespace Cognex.Designer.Core.Internal.TypeLoader
{
    /// <summary>The types the host offers for a kind of container.</summary>
    public interface ISupportedTypes { }
}

namespace Cognex.Designer.IDE.Internal.Search
{
    public interface ISystemSearcher
    {
        ErrorInformation[] ErrorSearch(IApplicationComponent component);
        TagSearchReference[] Search(IApplicationComponent component, Regex filter);
    }
}

namespace Cognex.Designer.Scripting.Internal
{
    public interface IScriptableObject { }
    public interface IScriptDefinition { }
}

namespace Cognex.Designer.Editor.Modes
{
    /// <summary>The IDE's mode: programming or testing. The plug-in's code names the programming mode both ways.</summary>
    public enum DevEnvMode { Program, Test, Programming = Program }

    public class DevEnvModeChangedEventArgs : EventArgs
    {
        public DevEnvModeChangedEventArgs(DevEnvMode mode) { Mode = mode; }
        public DevEnvMode Mode { get; }
    }

    public interface IDevEnvModeProvider
    {
        DevEnvMode Mode { get; }
        event EventHandler<DevEnvModeChangedEventArgs> ModeChanged;
    }

    /// <summary>The IDE's mode switch.</summary>
    public class DevEnvModeProvider : IDevEnvModeProvider
    {
        private DevEnvMode _mode;
        public DevEnvMode Mode
        {
            get => _mode;
            set { if (_mode != value) { _mode = value; ModeChanged?.Invoke(this, new DevEnvModeChangedEventArgs(value)); } }
        }
        public event EventHandler<DevEnvModeChangedEventArgs> ModeChanged;
    }
}

namespace Cognex.Designer.UI.Utils
{
    public abstract class NotifyObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public class RelayCommand : ICommand
    {
        private readonly Action<object> _execute;
        private readonly Func<object, bool> _canExecute;
        public RelayCommand(Action<object> execute, Func<object, bool> canExecute = null) { _execute = execute; _canExecute = canExecute; }
        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);
        public void Execute(object parameter) => _execute(parameter);
    }

    /// <summary>Shows the IDE's windows; a window is a WPF Window, passed as object so that the parts using the manager load where WPF is missing.</summary>
    public interface IWindowManager
    {
        bool? ShowCenteredDialog(object window);
        void ShowCentered(object window);
    }

    /// <summary>Shows a please-wait text while the returned scope is open (after the delay).</summary>
    public interface IBackgroundWaiter
    {
        IDisposable Wait(string message, TimeSpan delay = default(TimeSpan));
    }

    /// <summary>The host's busy waiter: Message is the text shown while a wait scope is open.</summary>
    public class BackgroundWaiter : IBackgroundWaiter
    {
        public string Message { get; private set; }

        public IDisposable Wait(string message, TimeSpan delay = default(TimeSpan))
        {
            var previous = Message;
            Message = message;
            return new Scope(() => Message = previous);
        }

        private sealed class Scope : IDisposable
        {
            private Action _end;
            public Scope(Action end) { _end = end; }
            public void Dispose() { _end?.Invoke(); _end = null; }
        }
    }
}
