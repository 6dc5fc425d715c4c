/*
 * Opens a deep learning runtime block by letting the user pick a runtime workspace file and
 * uploading it into the block. Subjects of any other type are ignored. While the upload runs, the
 * busy service is told a long operation is starting if one is registered. A failed upload is
 * reported in an error message box instead of being thrown to the caller.
 */
using System.Composition;

using Cognex.Designer.Core.Internal.TypeLoader;
using Cognex.Designer.DeepLearning.Internal;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.Editor.Modes;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.UI.Utils;
using ViDi2.Common.Utilities;
using ViDi2.UI;

namespace Cognex.Designer.DeepLearning.IDE
{
    [Export(typeof(IObjectEditor))]
    public class DeepLearningRuntimeBlockEditor :
      ObjectEditor<DeepLearningRuntimeBlockBase>
  {
        private readonly ISupportedTypes _supportedTypes;

        private readonly IWindowManager _windowManager;

        [ImportingConstructor]

        public DeepLearningRuntimeBlockEditor(IDevEnvModeProvider modeProvider)

          : base(modeProvider, false)

        {

        }

        /// <summary>
        /// The path argument is not used; the file always comes from the dialog.
        /// </summary>
        public override void Open(Core.IApplicationComponent subject, string path = "")
        {
            var dlBlock = subject as DeepLearningRuntimeBlockBase;
            if (dlBlock != null)
            {
                IOpenFileDialog openFileDialog = ViDi2.Common.Utilities.ServiceLocator.Instance.GetNewInstance<IOpenFileDialog>();
                // Standard file dialog filter of the form "description (*ext)|*ext", so only files
                // with the runtime workspace extension are listed.
                openFileDialog.Filter = Resources.ViDiRuntimeWorkspace + " (*" + WorkspaceFilesManager.RuntimeWorkspaceExtension + ")|*" + WorkspaceFilesManager.RuntimeWorkspaceExtension;

                if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The busy service is optional; the null-conditional call skips the
                    // preparation when none is registered.
                    var busyService = ViDi2.Common.Utilities.ServiceLocator.Instance.GetExistingInstanceOrDefault<IBusyService>();
                    busyService?.PrepareForLongRunningOperation(true);

                    try
                    {
                        dlBlock.UploadRuntimeWorkspace(openFileDialog.FileName);
                    }
                    catch (ViDi2.InvalidArgumentException)
                    {
                        ViDi2.Common.Utilities.ServiceLocator.Instance.GetNewInstance<IErrorMessageBoxService>().Show(Cognex.Designer.DeepLearning.Properties.Resources.OnlyWorkspacesWithASingleStreamAreSupported, (typeof(ViDi2.InvalidArgumentException)).Name);
                    }
                    catch (System.Exception ex)
                    {
                        // Any other failure shows the exception's message, with its type name as
                        // the caption.
                        ViDi2.Common.Utilities.ServiceLocator.Instance.GetNewInstance<IErrorMessageBoxService>().Show(ex.Message, ex.GetType().Name);
                    }
                }
            }
        }
    }

}
