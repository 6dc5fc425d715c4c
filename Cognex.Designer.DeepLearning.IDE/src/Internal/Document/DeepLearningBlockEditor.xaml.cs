/*
 * Code-behind for the editor that hosts a deep learning block or, with a null block, a sub-task's
 * database view. The constructor stores the sub-task, the block and the block's training stream.
 * It enables the view only in programming mode and rechecks this on each mode change. Command
 * bindings from the inner BlockControl are copied in on Loaded and cleared on Unloaded. Closing
 * asks about unsaved changes, which come from _isModified. Remove drops every reference before the
 * base removal.
 */
using System.Collections.Generic;
using System.Windows;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.Controls.Properties;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.Internal;
using Cognex.Designer.IDE.Internal.Windows;
using Cognex.Designer.Scripting;
using Cognex.Designer.Scripting.Internal;
using Cognex.Designer.UI.Utils;
using Cognex.ServiceLocator;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Document
{
  [DisplayName(typeof(Properties.Resources), nameof(Properties.Resources.DlEditor))]
  [Category(typeof(Properties.Resources), nameof(Properties.Resources.DeepLearning))]
  [Description(typeof(Properties.Resources), nameof(Properties.Resources.DeepLearningBlockEditor))]
  [TypeName(nameof(DeepLearningBlockEditor))]
  
  internal partial class DeepLearningBlockEditor : IDeepLearningBlockEditor
  {
    #region Fields
    private bool EventsSubscribed;
    private Scripting.Internal.IScriptableObject _currentScriptObject;
    private string _currentMessage;


    private bool _isModified;
    private bool _isSaving;

    private Scripting.Internal.IScriptDefinition _currentDefinition;

    /// <summary>
    /// Taken from the block at construction, so it is null for the database view; IsRunModeAllowed
    /// is then true.
    /// </summary>
    private ViDi2.Training.IStream _trainingStream;
    private bool _compileResult = true;
    #endregion Fields

    #region Properties
    public IDeepLearningSubTask SubTask { get; set; }
    public IDeepLearningBlockBase Block { get; set; }

    public ViDi2.Training.UI.IDatabaseExplorer DatabaseExplorer => BlockControl.DatabaseExplorer;
    public ViDi2.Training.UI.IViewer Viewer => BlockControl.Viewer;
    public ViDi2.Training.UI.IDatabaseOverview DatabaseOverview => BlockControl.DatabaseOverview;

    public bool IsRunModeAllowed
    {
      get
      {
        var allowed = true;
        // Run is refused while the stream is busy or the sub-task is in Train mode. Example: an
        // idle stream with the sub-task in any other mode gives true.
        if (_trainingStream != null)
          allowed = !_trainingStream.IsBusy && (SubTask == null || SubTask.InternalMode != DeepLearningMode.Train);
        return allowed;
      }
    }
    #endregion 

    #region Constructor

    public DeepLearningBlockEditor(IDevEnvModeProvider modeProvider, IDeepLearningSubTask subTask, DeepLearningBlockBase block) : base(modeProvider)
    {
      InitializeComponent();
      SubTask = subTask;
      _trainingStream = block?.TrainingStream;
      Block = block;
      EnableIfInProgramMode(modeProvider.Mode);
      // Raised after the assignments so bindings on Block and SubTask read the new values.
      RaisePropertyChanged(nameof(Block));
      RaisePropertyChanged(nameof(SubTask));

      Loaded += DeepLearningBlockEditor_Loaded;
      Unloaded += DeepLearningBlockEditor_Unloaded;
    }



    private void DeepLearningBlockEditor_Unloaded(object sender, RoutedEventArgs e)
    {
      // Clears all bindings, so repeated load and unload cycles re-add BlockControl's bindings
      // without piling up copies.
      CommandBindings.Clear();
    }

    private void DeepLearningBlockEditor_Loaded(object sender, RoutedEventArgs e)
    {
      CommandBindings.AddRange(BlockControl.CommandBindings);
    }

    #endregion

    public override void Remove()
    {
      SubTask = null;
      _trainingStream = null;
      Block = null;

      // Raised after the fields are nulled so bound views let go of the old block and sub-task
      // before the base removal.
      RaisePropertyChanged(nameof(Block));
      RaisePropertyChanged(nameof(SubTask));
      base.Remove();
    }


    #region PrivateMethods

    protected override void OnDevEnvModeChanged(object sender, DevEnvModeChangedEventArgs args)
    {
      EnableIfInProgramMode(args.Mode);
    }



    protected override bool GetIsVisibleInTestMode()
    {
      return true;
    }
    #endregion PrivateMethods
    protected override void OnActiveSet()
    {
      base.OnActiveSet();
    }

    protected override void OnSubjectChanged()
    {
      base.OnSubjectChanged();
    }

    protected override bool GetHasContentChanged()
    {
      return _isModified;
    }


    protected virtual void RemoveScript()
    {
      Locator.Current.GetInstance<IDocumentManager>().CloseEditor(Subject, Path);
    }
    protected override void OnClose()
    {
      // Cancel keeps the editor open. Don't Save closes without saving. Save closes only when
      // SaveChanges returns true; otherwise the editor stays open.
      if (ContentChanged)
      {
        var result = UnsavedChangesDialog.ShowUnsavedChanges(Title);
        if (result == SaveDialogResult.Cancel)
          return;
        if (result == SaveDialogResult.DontSave)
        {
          base.OnClose();
          return;
        }
        if (SaveChanges())
        {
          base.OnClose();
          return;
        }
      }
      else
      {
        base.OnClose();
      }
    }



    protected override bool SaveChanges()
    {
      try
      {
        // Pumps pending dispatcher work. _isSaving is true only inside the try, and the method
        // returns true unless DoEvents throws.
        WpfApplication.DoEvents();
        _isSaving = true;
      }
      finally
      {
        _isSaving = false;
      }

      return true;
    }

    private void EnableIfInProgramMode(DevEnvMode mode)
    {
      // Any mode other than Programming disables the whole editor.
      IsEnabled = mode == DevEnvMode.Programming;
    }

    
  }
}
