/*
 * Holds the display state of one status-bar item for a deep-learning tool (text, icon, tooltip,
 * command, visibility and an animation flag) and raises PropertyChanged on each set, so a bound
 * view refreshes. The tool-info source is fixed at construction, and the one-argument constructor
 * supplies a DefaultToolInfoService. Subclasses can draw icons from a static resource dictionary
 * shared by all instances.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Cognex.Designer.DeepLearning.Controls.ViewModels.Tools;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.StatusBar
{
    public class ToolStatusBarItemViewModel : INotifyPropertyChanged
    {
        public DeepLearningToolViewModel Parent { get; }

        /// <summary>
        /// Items start visible and unanimated. These setters raise PropertyChanged too, but no
        /// handler can be subscribed yet, so nothing is notified.
        /// </summary>
        public ToolStatusBarItemViewModel(DeepLearningToolViewModel parent, IGetToolInfo toolInfo)
        {

            Parent = parent;
            IsVisible = true;
            ToolInfo = toolInfo;
            UseAnimation = false;
        }

        public ToolStatusBarItemViewModel(DeepLearningToolViewModel parent)
            : this(parent, new DefaultToolInfoService())
        {
        }

        private string _itemText;
        public string ItemText
        {
            get => _itemText;
            set
            {
                _itemText = value;
                RaisePropertyChanged(nameof(ItemText));
                // HasItemText is computed from ItemText, so it is announced here as well; setting
                // null or "" makes it false.
                RaisePropertyChanged(nameof(HasItemText));
            }
        }

        private Canvas _icon;
        public Canvas Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                RaisePropertyChanged(nameof(Icon));
            }
        }

        public RoutedUICommand ToolCommand { get; set; }

        private string _toolTip;
        public string ToolTip
        {
            get => _toolTip;
            set
            {
                _toolTip = value;
                RaisePropertyChanged(nameof(ToolTip));
            }
        }

        /// <summary>
        /// Assigned once in the constructor and never replaced afterwards.
        /// </summary>
        public readonly IGetToolInfo ToolInfo;

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                _isVisible = value;
                RaisePropertyChanged(nameof(IsVisible));
            }
        }

        private bool _useAnimation;
        public bool UseAnimation
        {
            get => _useAnimation;
            set
            {
                _useAnimation = value;
                RaisePropertyChanged(nameof(UseAnimation));
            }
        }

        public bool HasItemText => !string.IsNullOrEmpty(ItemText);
        public bool HasIcon => Icon != null;
        public bool HasToolCommand => ToolCommand != null;

        /// <summary>
        /// Removes the item's event handlers; the tool view model calls it when it is cleaned up or
        /// replaces the item.
        /// </summary>
        public virtual void Cleanup()
        {
        }

        /// <summary>
        /// PropertyChanged is null while nothing subscribes, and the null-conditional call then
        /// does nothing.
        /// </summary>
        internal void RaisePropertyChanged(string prop) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The pack URI uses this assembly's simple name, so it resolves Resources/Icons.xaml
        /// inside the assembly that contains this class.
        /// </summary>
        protected static ResourceDictionary Icons = new ResourceDictionary
        {
            Source = new Uri(@"pack://application:,,,/" + typeof(ToolStatusBarItemViewModel).Assembly.GetName().Name + ";component/Resources/Icons.xaml")
        };
    }
}
