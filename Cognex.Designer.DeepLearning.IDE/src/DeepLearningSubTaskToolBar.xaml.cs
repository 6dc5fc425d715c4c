/*
 * A WPF toolbar binds its XAML to an injected view model and disposes that view model when it is
 * itself disposed.
 */
using Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel;
using System;

namespace Cognex.Designer.DeepLearning.IDE
{
  /// <summary>
  /// Interaction logic for DeepLearningSubTaskToolBar.xaml
  /// </summary>
  public partial class DeepLearningSubTaskToolBar : System.Windows.Controls.ToolBar, IDisposable
  {
    private DeepLearningSubTaskToolBarViewModel _vm;

    /// <summary>
    /// Create an instance.
    /// </summary>
    public DeepLearningSubTaskToolBar(DeepLearningSubTaskToolBarViewModel vm)
    {
      InitializeComponent();

      this._vm = vm;
      // The XAML bindings resolve against this view model.
      this.DataContext = vm;
    }

    public void Dispose()
    {
      // The toolbar owns the view model, so it should not be shared or used after this.
      this._vm.Dispose();
    }
  }
}
