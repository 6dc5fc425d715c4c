/*
 * Adds a Deep Learning menu entry that opens the offline integration help page. The page path is
 * built under the engine's root folder. If the file is missing, a document message dialog owned by
 * the main window is shown instead. The entry is always enabled.
 */
using System.Composition;
using Cognex.Designer.IDE.MainMenu;
using Cognex.Designer.DeepLearning.IDE.Properties;
using ViDi2.UI;
using System.Diagnostics;
using System.IO;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Explorer
{
    [Export(typeof(IMenuAction))]
    public class DocumentationMenuItem : MenuActionBase
    {
        #region Constructor
        [ImportingConstructor]
        public DocumentationMenuItem()
        {
            DisplayName = Resources.OfflineDocumentation;
            Path = "Deep Learning|Documentation";
            ToolTip = Resources.OfflineDocumentationToolTip;
            Position = 0;
            ActionType = ActionType.Primary;
        }
        #endregion

        #region Overrides
        protected override void OnExecute(object obj)
        {
            // The folder comes from the engine helper, followed by the fixed Docs subfolders and
            // the page file name.
            string fileNamePath = System.IO.Path.Combine(ViDi2.Helper.GetViDiRootEnvironnementVariable(), "Docs", "VisionPro DL", "Content", "Topics", "integration", "vde-integration.htm");
            // Checked first so a missing install shows a dialog instead of a failed process start.
            if (!File.Exists(fileNamePath))
            {
                var dialog = new ViDi.NET.UI.DocumentMessageDialog();
                dialog.Title = Resources.ErrorDocumentationNotFoundCaption;
                dialog.Owner = System.Windows.Application.Current.MainWindow;
                dialog.ShowDialog();
            }
            else
            {
                // The file path itself is passed to Process.Start.
                Process.Start(fileNamePath);
            }
        }

        protected override bool CanExecute(object obj)
        {
            return true;
        }
        #endregion
    }
}
