/*
 * Backs the stream editor of a deep learning sub task, letting the user pick, add, clone, remove
 * and rename streams. Each command hands its work to the sub task and is enabled only in program
 * mode with a training workspace, and removal also needs more than one stream. The view model
 * mirrors the sub task's StreamName and AvailableStreams through PropertyChanged and caches the
 * environment mode from ModeChanged, and Dispose must be called to detach both handlers. Renaming
 * takes two steps: RenameStreamCmd turns on IsEditingStreamName, and RenameStream then commits or
 * discards the entered text and ends editing.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Cognex.Designer.Core.ObjectModel;
using Cognex.Designer.DeepLearning;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.UI.Utils;
using Cognex.Designer.DeepLearning.IDE.Internal.Actions;
using Cognex.Designer.DeepLearning.IDE.Internal.Document;
using Cognex.Designer.IDE.Documents;
using Cognex.ServiceLocator;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.Devices;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
  public class StreamEditorViewModel : NotifyObject, IDisposable
  {
    /// <param name="subTask"></param>
    /// <param name="modeProvider"></param>
    public StreamEditorViewModel(IDeepLearningSubTask subTask, IDevEnvModeProvider modeProvider)
    {
      // Both arguments are required because handlers are attached to them right away, and null
      // throws ArgumentException naming the argument.
      if (subTask == null)
      {
        throw new ArgumentException("subTask");
      }

      if (modeProvider == null)
      {
        throw new ArgumentException("modeProvider");
      }

      _subTask = subTask;
      _subTask.PropertyChanged += _subTask_PropertyChanged;
      _modeProvider = modeProvider;
      _devEnvMode = _modeProvider.Mode;    
      _modeProvider.ModeChanged += _modeProvider_ModeChanged;

      CloneStreamCmd = new RelayCommand(a => CloneStream(), e => CloneStreamEnabled);
      AddStreamCmd = new RelayCommand(a => AddStream(), e => AddStreamEnabled);
            RemoveStreamCmd = new RelayCommand(a => RemoveStream(), e => RemoveStreamEnabled);
            RenameStreamCmd = new RelayCommand(a => StartRename(), e => RenameStreamEnabled);
      // Switching, adding or removing a stream below first clears this service's selection.
      SelectionService = new DeepLearningSubTaskEditorSelectionService();
    }

    public ISelectionService SelectionService { get; set; }

    public bool IsInProgramMode
    {
       get { return _devEnvMode == DevEnvMode.Program; }
    }

    private void _modeProvider_ModeChanged(object sender, DevEnvModeChangedEventArgs e)
    {
      // Store last DevEnvMode
      _devEnvMode = e.Mode;
      
      // Update bindings
      OnPropertyChanged("IsInProgramMode");
    }

    private void _subTask_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      switch (e.PropertyName)
      {
        case "StreamName":
          OnPropertyChanged("SelectedStream");
          break;

        // A changed stream list makes command states re-evaluate, since RemoveStreamEnabled
        // depends on its length. If no stream is selected, the first one is selected; on an empty
        // list FirstOrDefault gives null and nothing changes.
        case "AvailableStreams":
          OnPropertyChanged("AvailableStreams");
          CommandManager.InvalidateRequerySuggested();
          if (SelectedStream == null)
          {
            SelectedStream = AvailableStreams.FirstOrDefault();
          }
          break;

        default:
          break;
      }
    }

    public string[] AvailableStreams
    {
      get
      {
        return _subTask.AvailableStreams;
      }
    }

    public string SelectedStream
    {
      get
      {
        return _subTask.StreamName;
      }
      set
      {
        // The selection is cleared before the stream switches, and only on a real change, so
        // setting the current name again keeps the selection.
        if (_subTask.StreamName != value)
        {
          SelectionService.ClearSelectedElements();
          _subTask.StreamName = value;          
        }
      }
    }

    public bool IsEditingStreamName
    {
      get
      {
        return _isEditingStreamName;
      }
      set
      {
        if (_isEditingStreamName != value)
        {
          _isEditingStreamName = value;
          OnPropertyChanged("IsEditingStreamName");
        }
      }
    }

    public ICommand CloneStreamCmd { get; private set; }

    public void CloneStream()
    {
      // With no IBackgroundWaiter registered, ?. gives null and the using block simply runs the
      // clone without a wait indicator.
      using (Locator.Current.GetInstanceOrDefault<IBackgroundWaiter>()?.Wait(Resources.CloningStreamPleaseWait, TimeSpan.FromMilliseconds(100)))
      {
        _subTask.CloneStream();
      }
    }

    public bool CloneStreamEnabled
    {
      get { return IsInProgramMode && HasTrainingWorkspace; }
    }

    public ICommand AddStreamCmd { get; private set; }

    public void AddStream()
    {
      using (Locator.Current.GetInstanceOrDefault<IBackgroundWaiter>()?.Wait(Resources.AddingNewStreamPleaseWait, TimeSpan.FromMilliseconds(100)))
      {
        // The selection is cleared before the sub task adds the stream, as in the SelectedStream
        // setter.
        SelectionService.ClearSelectedElements();
        _subTask.AddEmptyStream();
      }
    }

    public bool AddStreamEnabled
    {
      get { return IsInProgramMode && HasTrainingWorkspace; }
    }

    public ICommand RemoveStreamCmd { get; private set; }

    public void RemoveStream()
    {
      using (Locator.Current.GetInstanceOrDefault<IBackgroundWaiter>()?.Wait(Resources.RemovingStreamPleaseWait, TimeSpan.FromMilliseconds(100)))
      {
        SelectionService.ClearSelectedElements();
        _subTask.RemoveStream();
      }
    }

    public bool RemoveStreamEnabled
    {
      // For example, with streams ["A", "B"] removal is allowed but with only ["A"] it is not, so
      // the last stream cannot be removed this way.
      get { return AvailableStreams.Length > 1 && IsInProgramMode && HasTrainingWorkspace; }
    }

    public ICommand RenameStreamCmd { get; }

    private void StartRename()
    {
       IsEditingStreamName = true;
    }

    /// <param name="newName"></param>
    public void RenameStream(string newName)
    {
       // Null or empty text is not applied, and the stream keeps its name.
       if (!string.IsNullOrEmpty(newName))
         { 
            using (Locator.Current.GetInstanceOrDefault<IBackgroundWaiter>()?.Wait(Resources.CloningStreamPleaseWait, TimeSpan.FromMilliseconds(100)))
            {
              _subTask.RenameStream(newName);
            }
         }
         else
         {
           //Force call of PropertyChanged the to update the Content, otherwise it might be empty in case no new name was specified.
           OnPropertyChanged("SelectedStream");
         }

         // Editing ends in both branches, so an empty entry also closes the editor.
         IsEditingStreamName = false;
    }

    public bool RenameStreamEnabled
    {
      get { return IsInProgramMode && HasTrainingWorkspace; }
    }

    private bool HasTrainingWorkspace
    {
      // All four stream commands need a training workspace on the sub task.
      get { return _subTask.TrainingWorkspace != null; }
    }

    public void Dispose()
    {
      _subTask.PropertyChanged -= _subTask_PropertyChanged;
      _modeProvider.ModeChanged -= _modeProvider_ModeChanged;
    }

    private IDeepLearningSubTask _subTask;
    private DevEnvMode _devEnvMode;
    private IDevEnvModeProvider _modeProvider;
    private bool _isEditingStreamName;
  }
}
