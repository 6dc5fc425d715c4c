/*
 * Block view model for DeepLearningBlockBase tools. It draws a gray block and supplies a family
 * color and an icon that ToolColorsAndIcons picks by the tool's type.
 */
using System;
using System.Windows.Media;
using System.Windows.Controls;

using Cognex.Designer.Sequences.IDE.Internal.Views.ViewModel;
using Cognex.Designer.DeepLearning.Controls;


namespace Cognex.Designer.DeepLearning.IDE.Internal.View.ViewModel
{
  [ExportAsBlockViewModel(typeof(IBlockViewModel), typeof(DeepLearningToolBlockViewModel), typeof(DeepLearningBlockBase))]
  public class DeepLearningToolBlockViewModel : BlockViewModel<DeepLearningBlockBase>
  {
    public DeepLearningToolBlockViewModel() : base(null)
    {
    }

    /// <param name="model"></param>
    public DeepLearningToolBlockViewModel(DeepLearningBlockBase model) : base(model)
    {
      base.Model = model;
    }

    public override Color BackgroundColor
    {
      get
      {
        return Colors.Gray;
      }
    }

    /// <summary>
    /// Computed on each read from Model.Tool.Type, so both this property and ToolIcon need a model
    /// whose Tool is set.
    /// </summary>
    public Color ToolFamilyColor
    {
      get { return ToolColorsAndIcons.GetFamilyColorForTool(Model.Tool.Type); }
    }

    public Canvas ToolIcon
    {
            get
            {
                return ToolColorsAndIcons.GetIconForTool(Model.Tool.Type);
            }
    }
    }
}
