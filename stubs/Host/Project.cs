// Stand-in for the host's SDK: the open project and the project services built on it.
using System;
using System.ComponentModel;
using Cognex.Designer.Core.Internal;

namespace Cognex.Designer.Core.Project
{
    public enum ProjectChange { ProjectLoaded, ProjectSaved, ProjectClosed }

    public class ProjectChangedEventArgs : EventArgs
    {
        public ProjectChangedEventArgs(ProjectChange change) { Change = change; }
        public ProjectChange Change { get; }
    }

    public interface IProjectSource
    {
        Uri ProjectPath { get; }
        event EventHandler<ProjectChangedEventArgs> ProjectChanged;
    }

    public interface IProjectOverrideConfiguration { }

    public interface IWriteableProject { }

    /// <summary>The project as a folder on disk; Save tells every listener that it was saved.</summary>
    public class ProjectSource : IProjectSource, IProjectOverrideConfiguration
    {
        public ProjectSource(string folder) { ProjectPath = folder == null ? null : new Uri(System.IO.Path.GetFullPath(folder) + System.IO.Path.DirectorySeparatorChar); }
        public Uri ProjectPath { get; }
        public event EventHandler<ProjectChangedEventArgs> ProjectChanged;
        public void Save() => ProjectChanged?.Invoke(this, new ProjectChangedEventArgs(ProjectChange.ProjectSaved));
    }

    /// <summary>A service of the project, registered under its service name; the host tells it when a project loads, starts or stops.</summary>
    public abstract class ProjectComponentContainerService : IApplicationComponent, IHandleOwner, INotifyPropertyChanged
    {
        protected ProjectComponentContainerService(IProjectSource projectSource, IProjectOverrideConfiguration projectOverrideConfiguration)
        {
            ProjectSource = projectSource;
        }

        public IProjectSource ProjectSource { get; }
        public ComponentHandle Handle { get; private set; }
        ComponentHandle IHandleOwner.Handle { get => Handle; set => Handle = value; }
        public string ServiceName => GetServiceName();

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected abstract string GetServiceName();
        protected virtual void OnLoaded() { }
        protected virtual void OnNewProjectStarted() { }
        protected virtual void OnStop() { }

        public void Load() => OnLoaded();
        public void StartNewProject() => OnNewProjectStarted();
        public void Stop() => OnStop();

        public virtual void Adding() { }
        public virtual void Added() { }
        public virtual void Removing() { }
        public virtual void Removed() { }
    }
}
