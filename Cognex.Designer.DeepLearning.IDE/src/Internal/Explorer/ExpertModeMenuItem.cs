/*
 * Main-menu checkbox that toggles expert mode and also serves as the IExpertModeStateService. The
 * constructor registers this instance with the shared ServiceLocator.Instance and starts from the
 * saved setting. Each execution flips the setting, copies it into IsChecked, sends an
 * IsExpertModeChangedMessage through the MVVM Light messenger, and then saves the settings.
 */
using System.Composition;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.Controls.Properties;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.IDE.MainMenu;
using GalaSoft.MvvmLight.Messaging;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI.ViewModels;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Explorer
{
  [Export(typeof(IMenuAction))]
  public class ExpertModeMenuItem : MenuActionBase, IExpertModeStateService
  {
    [ImportingConstructor]
    public ExpertModeMenuItem()
    {
      DisplayName = Resources.ExpertMode;
      Path = "ViDi|";
      ToolTip = Resources.IsExpertModeToolTip;
      Position = 3;
      ActionType = ActionType.CheckBox;
      PutSeparatorAfterItem = true;

      ViDi2.Common.Utilities.ServiceLocator.Instance.Register<IExpertModeStateService>(() => this);

      IsChecked = Settings.Default.IsExpertMode;
    }

    protected override bool CanExecute(object obj)
    {
      return true;
    }

    protected override void OnExecute(object obj)
    {
      Settings.Default.IsExpertMode = !Settings.Default.IsExpertMode;
      IsChecked = Settings.Default.IsExpertMode;
      Messenger.Default.Send(new IsExpertModeChangedMessage(IsChecked));
      Settings.Default.Save();
    }

    /// <summary>
    /// Reads the checkbox state, which OnExecute keeps equal to the saved setting.
    /// </summary>
    public bool IsExpertMode => IsChecked;
  }
}
