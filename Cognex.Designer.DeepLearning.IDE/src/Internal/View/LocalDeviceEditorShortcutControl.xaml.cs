/*
 * Shows a window for editing local device parameters. The window binds to its own properties. It
 * exposes whether an optimized-memory GPU license is present and the shared parameters service.
 */
using System.Windows;

using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.ServiceLocator;
using ViDi2.Common;

namespace Cognex.Designer.DeepLearning.IDE.Internal.View
{
    /// <summary>
    /// Interaction logic for LocalDeviceEditorShortcutControl.xaml
    /// </summary>
    public partial class LocalDeviceEditorShortcutControl : Window
    {
        public LocalDeviceEditorShortcutControl()
        {
            this.InitializeComponent();
            // Makes the window its own binding source, so XAML binds to the properties below.
            this.DataContext = this;

            // True if either optimized product code is licensed. It is read once, so a license
            // change needs a new window.
            this.IsOptimizedMemoryLicensed = Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.Runtime2BGPUOptimized) ||
                                             Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.Runtime2BGPUOptimizedPlus);
        }

        public bool IsOptimizedMemoryLicensed { get; }

        public LocalDeviceParametersService LocalDeviceParametersService
        {
            // Fetched from the locator on every get, not stored.
            get { return Locator.Current.GetInstance<LocalDeviceParametersService>(); }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
