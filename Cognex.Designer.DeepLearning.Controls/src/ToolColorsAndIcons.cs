using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ViDi2;

namespace Cognex.Designer.DeepLearning.Controls
{
    /// <summary>
    /// Family color and icon of a tool type; any other type, as the default one used when there is
    /// no tool, gets gray and the database icon.
    /// </summary>
    public static class ToolColorsAndIcons
    {
        private static readonly ResourceDictionary Icons = new ResourceDictionary { Source = new Uri("pack://application:,,,/Cognex.Designer.DeepLearning.Controls;component/Resources/Icons.xaml") };

        public static Color GetFamilyColorForTool(ToolType toolType)
        {
            switch (toolType)
            {
                case ToolType.Blue:
                case ToolType.BlueRead:
                    return Colors.RoyalBlue;

                case ToolType.Green:
                case ToolType.GreenLocalize:
                    return Colors.ForestGreen;

                case ToolType.Red:
                case ToolType.RedCheck:
                    return Colors.Firebrick;

                default:
                    return Colors.Gray;
            }
        }

        /// <summary>
        /// Each call gives a new Canvas, since the icons are not shared.
        /// </summary>
        public static Canvas GetIconForTool(ToolType toolType)
        {
            switch (toolType)
            {
                case ToolType.Blue:
                    return Icons["BlueTool"] as Canvas;

                case ToolType.BlueRead:
                    return Icons["BlueReadTool"] as Canvas;

                case ToolType.Green:
                case ToolType.GreenLocalize:
                    return Icons["GreenTool"] as Canvas;

                case ToolType.Red:
                case ToolType.RedCheck:
                    return Icons["RedTool"] as Canvas;

                default:
                    return Icons["Database"] as Canvas;
            }
        }
    }
}
