/*
 * Adds a main-menu entry under Deep Learning that shows the engine's about dialog. The entry is
 * enabled only while a runtime device with a control is registered. That device's control becomes
 * the dialog's data context, so the dialog displays data from the running engine. The runtime
 * control is looked up again on every CanExecute and OnExecute call, so the entry follows devices
 * being added or removed.
 */
using System.Composition;
using System.Linq;
using System.Windows;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.IDE.Documents;
using Cognex.Designer.IDE.MainMenu;
using Cognex.Designer.UI.Utils;
using ViDi2.UI;

namespace Cognex.Designer.DeepLearning.IDE.Internal.Document
{
    /// <summary>
    /// Shows the ViDi.NET about dialog.
    /// </summary>
    [Export(typeof(IMenuAction))]
    public class ShowAboutDialogMenuItem : MenuActionBase
    {
        private readonly IDocumentManager _documentManager;

        private readonly IWindowManager _windowManager;

        /// <summary>Initializes a new instance of the <see cref="ShowAboutDialogMenuItem"/> class.</summary>
        /// <param name="documentManager">The document manager.</param>
        /// <param name="windowManager">The window manager</param>
        [ImportingConstructor]
        public ShowAboutDialogMenuItem(IDocumentManager documentManager, IWindowManager windowManager)
        {
            _documentManager = documentManager;
            _windowManager = windowManager;

            DisplayName = Resources.About;
            Path = "Deep Learning|About";
            ToolTip = Resources.About;
            Position = 0;
            ActionType = ActionType.Primary;
        }

        /// <summary>
        /// The control is read again here, not cached from CanExecute.
        /// </summary>
        protected override void OnExecute(object obj)
        {
            var aboutWindow = new AboutDialog
            {
                DataContext = RuntimeControl
            };
            // Shown as a centered dialog through the injected window manager.
            this._windowManager.ShowCenteredDialog(aboutWindow);
        }

        protected override bool CanExecute(object obj)
        {
            // Disabled when no runtime device is registered or the first one found has no control.
            return RuntimeControl != null;
        }

        static ViDi2.IControl RuntimeControl
        {
            get
            {
                // Takes the first registered RuntimeDevice; any later ones are ignored.
                var runtimeDevice = Cognex.ServiceLocator.Locator.Current.GetInstance<Core.Internal.IRegister>()
                    .FindComponents<Designer.DeepLearning.Internal.Devices.RuntimeDevice>()
                    .FirstOrDefault();

                return runtimeDevice?.Control;
            }
        }
    }
}
