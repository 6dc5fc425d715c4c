/*
 * Wraps three tool-specific viewer view models so that their context menus drop the Rename entry
 * and the two entries that follow it, and picks the matching viewer for a database. The factory
 * tests the database's type and builds the red, blue or tool viewer. Any other non-null database
 * gets the library's generic viewer.
 */
using System.Collections.Generic;
using System.Linq;
using ViDi2.UI.ViewModels;
using ViDi2.Training;
using ViDi2.Training.UI.ViewModels;
using ViDi2.Training.UI;

namespace Cognex.Designer.DeepLearning.Controls.ViewModels.Viewer
{
    public class RedToolViewerViewModel : ViDi2.Training.UI.ViewModels.RedToolViewerViewModel
    {
        public RedToolViewerViewModel(IRedDatabase database) : base(database)
        {
        }

        public override IList<IMenuItemViewModel> ContextMenuViewModel
        {
            get
            {
                var menuItems = base.ContextMenuViewModel;
                // Single requires exactly one item bound to the Rename command and throws if there
                // is none or more than one.
                var renameMenuIndex = menuItems.IndexOf(menuItems.Single(cmvm => cmvm.Command == Rename));
                // Each RemoveAt shifts the later items down, so removing three times at one index
                // drops Rename and its next two neighbours. Fewer than two items after Rename
                // makes this throw.
                menuItems.RemoveAt(renameMenuIndex);
                menuItems.RemoveAt(renameMenuIndex);
                menuItems.RemoveAt(renameMenuIndex);
                return menuItems;
            }
        }
    }

    public class BlueToolViewerViewModel : ViDi2.Training.UI.ViewModels.BlueToolViewerViewModel
    {
        public BlueToolViewerViewModel(IBlueDatabase database) : base(database)
        {
        }

        public override IList<IMenuItemViewModel> ContextMenuViewModel
        {
            get
            {
                var menuItems = base.ContextMenuViewModel;
                var renameMenuIndex = menuItems.IndexOf(menuItems.Single(cmvm => cmvm.Command == Rename));
                menuItems.RemoveAt(renameMenuIndex);
                menuItems.RemoveAt(renameMenuIndex);
                menuItems.RemoveAt(renameMenuIndex);
                return menuItems;
            }
        }
    }

    public class ToolViewerViewModel : ViDi2.Training.UI.ViewModels.ToolViewerViewModel
    {
        public ToolViewerViewModel(IToolDatabase database) : base(database)
        {
        }

        public override IList<IMenuItemViewModel> ContextMenuViewModel
        {
            get
            {
                var menuItems = base.ContextMenuViewModel;
                var renameMenuIndex = menuItems.IndexOf(menuItems.Single(cmvm => cmvm.Command == Rename));
                menuItems.RemoveAt(renameMenuIndex);
                menuItems.RemoveAt(renameMenuIndex);
                menuItems.RemoveAt(renameMenuIndex);
                return menuItems;
            }
        }
    }

    public class ViewerViewModelFactory : IViewerViewModelFactory
    {
        public IViewerViewModel Create(IDatabase database)
        {
            // Cases are tried top to bottom, so a database implementing several of these
            // interfaces gets the first match: blue before red, red before tool.
            switch (database)
            {
                case IBlueDatabase blueDatabase:
                    return new BlueToolViewerViewModel(blueDatabase);

                case IRedDatabase redDatabase:
                    return new RedToolViewerViewModel(redDatabase);

                case IToolDatabase toolDatabase:
                    return new ToolViewerViewModel(toolDatabase);

                default:
                    // A null database matches no type pattern and lands here, so it yields null
                    // instead of a viewer.
                    return database != null ? new ViDi2.Training.UI.ViewModels.ViewerViewModel(database) : null;
            }
        }
    }
}
