/*
 * Adds a Properties entry to the explorer context menu for a local deep learning device. The entry
 * shows only when exactly one node is selected, that node's subject is a DeviceStatusMonitor, and
 * the monitored device is an ILocalDevice. Executing it opens the local device shortcut window,
 * which reads its parameters from the shared LocalDeviceParametersService rather than from the
 * selected node.
 */
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using Cognex.Designer.UI.Utils;
using Cognex.Designer.Devices.Internal;
using Cognex.Designer.IDE;
using Cognex.Designer.IDE.Explorer;
using Cognex.Designer.IDE.Explorer.ContextMenu;
using System.Windows;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.DeepLearning.IDE.Internal.View;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Explorer.ContextMenu
{
    /// <summary>
    /// Registered under the Properties resource text, in the "0Custom" category with order 1.
    /// </summary>
    [ExportContextMenuEntry(typeof(Resources), nameof(Resources.Properties), OrderSet = 1, CategorySet = "0Custom")]
    [Shared]
    internal class DevicePropertiesMenuItem : BaseNodeContextMenuEntry
    {
        IWindowManager _windowManager;

        [ImportingConstructor]
        public DevicePropertiesMenuItem(IDevEnvModeProvider modeProvider, IWindowManager windowManager) : base(modeProvider)
        {
            _windowManager = windowManager;
        }

        /// <summary>
        /// Null because the entry has no submenu.
        /// </summary>
        public override IEnumerable<IBaseNodeContextMenuEntry> GetSubItems(IBaseNode[] selectedNodes)
        {
            return null;
        }

        public override ContextMenuEntryMetadata GetInternalMetaData(IBaseNode[] selectedNodes)
        {
            return null;
        }

        /// <summary>
        /// Count() runs over the whole array; with zero or several nodes selected the entry is
        /// hidden.
        /// </summary>
        public override bool IsVisible(IBaseNode[] selectedNodes)
        {
            if (selectedNodes.Count() != 1)
                return false;

            var deviceStatusMonitor = selectedNodes.First().Subject as DeviceStatusMonitor;
            if (deviceStatusMonitor == null)
                return false;

            return deviceStatusMonitor.Device is ILocalDevice;
        }

        public override void Execute(IBaseNode[] selectedNodes)
        {
            // The selection is not passed along; a new window is created on each call.
            var window = new LocalDeviceEditorShortcutControl();
            _windowManager.ShowCentered(window);
        }
    }
}
