// Stand-in for the engine UI library: the base of its view models, context menu entries and view commands.
using System;
using System.Windows.Input;
using ViDi2.Training.UI.ViewModels;

namespace ViDi2.UI.ViewModels
{
    public abstract class ViewModelBase
    {
        // The engine's own view model factories are in the locator before any view model asks for one.
        static ViewModelBase()
        {
            UiServices.Register();
        }

        /// <summary>The flag tells a view model made for a designer surface; this stand-in is never one.</summary>
        protected ViewModelBase(bool isInDesignMode)
        {
        }

        /// <summary>The base holds nothing to release.</summary>
        public virtual void Cleanup()
        {
        }
    }

    public interface IMenuItemViewModel
    {
        ICommand Command { get; }
    }

    internal sealed class MenuItemViewModel : IMenuItemViewModel
    {
        public MenuItemViewModel(string header, ICommand command)
        {
            Header = header;
            Command = command;
        }

        public string Header { get; }
        public ICommand Command { get; }
    }

    /// <summary>
    /// A command that the engine's views carry out: it runs the handlers that views add to Executed and
    /// can run only while one is there (none is, where no view is shown).
    /// </summary>
    internal sealed class ViewCommand : ICommand
    {
        public event EventHandler<object> Executed;
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => Executed != null;

        public void Execute(object parameter) => Executed?.Invoke(this, parameter);
    }
}
