// Stand-in for the engine UI library: the views of a tool's database; each shows its view model (its DataContext).
using System.Windows.Controls;
using System.Windows.Data;

namespace ViDi2.Training.UI.Views
{
    public class DatabaseExplorerView : ContentControl, IDatabaseExplorer
    {
        public DatabaseExplorerView() => SetBinding(ContentProperty, new Binding());
    }

    public class ViewerView : ContentControl, IViewer
    {
        public ViewerView() => SetBinding(ContentProperty, new Binding());
    }

    public class DatabaseOverviewView : ContentControl, IDatabaseOverview
    {
        public DatabaseOverviewView() => SetBinding(ContentProperty, new Binding());
    }
}
