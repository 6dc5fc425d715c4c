/*
 * Main-menu checkbox that turns the new feature graphics on or off and serves as the
 * IShowNewFeatureGraphicsProvider registered in the shared ServiceLocator.Instance. It starts
 * checked on every construction rather than from saved settings. Each execution flips IsChecked
 * and sends a ShowNewFeatureGraphicsChangedMessage with the new value.
 */
using System.Composition;
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.Controls.Properties;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.IDE.MainMenu;
using GalaSoft.MvvmLight.Messaging;
using ViDi.NET.UI.Interfaces;
using ViDi2.Common.Utilities;
using ViDi2.Training;
using ViDi2.Training.UI;
using ViDi2.UI.ViewModels;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Explorer
{
  [Export(typeof(IMenuAction))]
  internal class ShowNewFeatureGraphicsMenuItem : MenuActionBase, IShowNewFeatureGraphicsProvider
  {
    [ImportingConstructor]
    public ShowNewFeatureGraphicsMenuItem()
    {
      DisplayName = Resources.NewFeatureGraphics;
      Path = "ViDi|FeatureGraphics";
      ToolTip = Resources.NewFeatureGraphicsTooltip;
      Position = 0;
      ActionType = ActionType.CheckBox;
      PutSeparatorAfterItem = true;

      ViDi2.Common.Utilities.ServiceLocator.Instance.Register<IShowNewFeatureGraphicsProvider>(() => this);
      IsChecked = true;
    }

    protected override void OnExecute(object obj)
    {
      IsChecked = !IsChecked;
      // The message carries ShowNewFeatureGraphics, which reads IsChecked, so it must be sent
      // after the flip to report the new state.
      Messenger.Default.Send(new ShowNewFeatureGraphicsChangedMessage(ShowNewFeatureGraphics));
    }

    protected override bool CanExecute(object obj)
    {
      return true;
    }

    public bool ShowNewFeatureGraphics => IsChecked;
  }
}
