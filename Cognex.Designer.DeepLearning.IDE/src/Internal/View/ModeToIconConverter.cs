/*
 * Converts a DeepLearningMode value into a Canvas icon for WPF bindings, in one direction only.
 * Convert picks a resource key for each mode and looks it up in a ResourceDictionary that is
 * loaded once from the Icons.xaml pack URI in the controls assembly.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
  public class ModeToIconConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Any value that is not a mode, null included, is rejected with NotSupportedException.
      if (!(value is DeepLearningMode))
      {
        throw new NotSupportedException();
      }

      Canvas icon = null;
      DeepLearningMode mode = (DeepLearningMode)value;
      switch (mode)
      {
        case DeepLearningMode.Add:
          icon = Icons["AddMode"] as Canvas;
          break;

        case DeepLearningMode.Record:
          icon = Icons["RecordMode"] as Canvas;
          break;

        case DeepLearningMode.Run:
          icon = Icons["RunMode"] as Canvas;
          break;

        // Other modes, such as Invalid, fall through and return null, and the 'as' cast also gives
        // null when a resource is not a Canvas.
        default:
          break;
      }

      return icon;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }

    static ResourceDictionary Icons = new ResourceDictionary() { Source = new Uri("pack://application:,,,/Cognex.Designer.DeepLearning.Controls;component/Resources/Icons.xaml") };
  }
}
