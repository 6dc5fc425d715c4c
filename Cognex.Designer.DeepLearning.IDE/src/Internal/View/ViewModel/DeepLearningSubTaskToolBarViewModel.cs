/*
 * Backs the toolbar of a deep learning sub task. It exposes the selectable modes, mirrors the sub
 * task's Mode as SelectedMode, and offers a command that opens the sub task's "Record" editor
 * through the document manager. It subscribes to the sub task's PropertyChanged and the
 * environment's ModeChanged when constructed, and Dispose must be called to detach both handlers.
 * The environment mode is cached so IsInProgramMode can answer without asking the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Cognex.Designer.Core.ObjectModel;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.UI.Utils;
using Cognex.Designer.Devices;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.IDE.Documents;
using Cognex.ServiceLocator;


namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
  public class DeepLearningSubTaskToolBarViewModel : NotifyObject, IDisposable
  {
    /// <param name="subTask"></param>
    /// <param name="modeProvider"></param>
    public DeepLearningSubTaskToolBarViewModel(DeepLearningSubTaskBase subTask, IDevEnvModeProvider modeProvider)
    {
      _subTask = subTask;
      OnPropertyChanged("SubTask");
      _subTask.PropertyChanged += _subTask_PropertyChanged;

      _modeProvider = modeProvider;
      // Seed the cache so IsInProgramMode is right before the first ModeChanged event arrives.
      _devEnvMode = _modeProvider.Mode;
      _modeProvider.ModeChanged += _modeProvider_ModeChanged;
      // Modes holds every enum value except Invalid, in declaration order, and Tweaking stays in.
      List<DeepLearningMode> modes = ((DeepLearningMode[])Enum.GetValues(typeof(DeepLearningMode))).ToList();
      modes.Remove(DeepLearningMode.Invalid);
      _modes = modes.ToArray();
      // The command's can-execute follows ConfigureRecordsEnabled, which checks only program mode,
      // not CanConfigureRecords.
      ConfigureRecordsCmd = new RelayCommand(o => ConfigureRecords(), e => ConfigureRecordsEnabled);
    }

    private void _modeProvider_ModeChanged(object sender, DevEnvModeChangedEventArgs e)
    {
      // Store last DevEnvMode
      _devEnvMode = e.Mode;

      // Update binding
      OnPropertyChanged("IsInProgramMode");
    }

    public bool IsInProgramMode
    {
      get { return _devEnvMode == DevEnvMode.Program; }
    }

    private void _subTask_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        // A Mode change on the sub task, including one made through SelectedMode, reaches bindings
        // as a SelectedMode change.
        case "Mode":
          OnPropertyChanged("SelectedMode");
          break;
      }
    }

    public DeepLearningMode[] Modes
    {
      get { return _modes; }
    }

    public DeepLearningMode SelectedMode
    {
      get { return _subTask.Mode; }
      set
      {
        // The sub task is written only on a real change, so a binding that echoes the current
        // value sets nothing.
        if (_subTask.Mode != value)
        {
          _subTask.Mode = value;
        }
      }
    }

    public DeepLearningSubTaskBase SubTask
    {
      get { return _subTask; }
    }

    public ICommand ConfigureRecordsCmd { get; private set; }

    public bool CanConfigureRecords
    {
      // Resolved from the service locator on each read, this asks whether a "Record" editor can be
      // opened for this sub task.
      get { return Locator.Current.GetInstance<IDocumentManager>().CanEdit(_subTask, "Record"); }
    }

    public void ConfigureRecords()
    {
      Locator.Current.GetInstance<IDocumentManager>().GetEditor(_subTask, "Record", true);
    }

    public bool ConfigureRecordsEnabled
    {
        get
        {
            return IsInProgramMode;
        }
    }

    public void Dispose()
    {
      _subTask.PropertyChanged -= _subTask_PropertyChanged;
      _modeProvider.ModeChanged -= _modeProvider_ModeChanged;
    }

    private DeepLearningSubTaskBase _subTask;
    private DeepLearningMode[] _modes;
    private DevEnvMode _devEnvMode;
    private IDevEnvModeProvider _modeProvider;
  }
}
