/*
 * User control with no logic beyond loading its markup.
 */
using System.Windows.Controls;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    public partial class ModeSwitcher : UserControl
    {
        public ModeSwitcher()
        {
            InitializeComponent();
        }
    }
}
