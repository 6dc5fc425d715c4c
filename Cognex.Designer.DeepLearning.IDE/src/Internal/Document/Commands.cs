/*
 * Declares two shared routed UI commands that take their text and name from localized resources:
 * Exit, bound to Ctrl+Q, and About, which has no key gesture.
 */
using System.Windows.Input;
using Cognex.Designer.DeepLearning.IDE.Properties;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Document
{
  public static class Commands
  {
    public static readonly RoutedUICommand Exit = new RoutedUICommand(Resources.Exit, Resources.Exit, typeof(Commands), new InputGestureCollection { new KeyGesture(Key.Q, ModifierKeys.Control) });
    public static readonly RoutedUICommand About = new RoutedUICommand(Resources.About, Resources.About, typeof(Commands));
  }
}
