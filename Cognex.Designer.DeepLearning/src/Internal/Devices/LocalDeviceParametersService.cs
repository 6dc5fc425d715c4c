using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.ObjectModel.Internal;
using Cognex.Designer.Core.Project;
using Cognex.Designer.DeepLearning.Properties;
using System;
using System.Composition;
using System.Linq;
using ViDi2.Common;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// Service to manage the parameters of a local device.
    /// </summary>
    [Layer(ApplicationLayer.Hardware)]
    public class LocalDeviceParametersService : ProjectComponentContainerService
    {
        /// <summary>
        /// Returned by GetServiceName; changing it changes the key the service is registered and
        /// saved under.
        /// </summary>
        private const string ServiceName = "LocalDeviceParametersService";

        /// <summary>
        /// Default constructor
        /// </summary>
        [ImportingConstructor]
        public LocalDeviceParametersService(IProjectSource projectSource, IProjectOverrideConfiguration projectOverrideConfiguration) : base(projectSource, projectOverrideConfiguration)
        {
            // Defaults apply until OnLoaded or a new project parses the command line over them:
            // memory override disabled, zero megabytes.
            ViDiDesignerCommandLineOptions = new ViDiDesignerCommandLineOptions
            {
                DebugLogging = { Value = false },
                GpuMode = { Value = default(ViDi2.GpuMode) },
                OptimizedGpuMemoryMegaBytes = { Value = 0 },
                OptimizedGpuMemoryOverride = { Value = ViDi2.OptimizedGpuMemoryOverride.Disabled },
            };
        }

        /// <summary>
        /// Get command-line arguments for ViDi project 
        /// </summary>
        /// <returns>string array with command-line arguments</returns>
        protected virtual string[] GetCommandLineArgs()
        {
            return Environment.GetCommandLineArgs();
        }

        /// <summary>
        /// Check if we have to override the GPU memory with value from the command line.
        /// </summary>
        protected virtual void OverrideCurrentValueWithCommandLine()
        {
            var args = GetCommandLineArgs();
            // Parsing starts from the current options, so values not given on the command line
            // keep their saved or default value.
            ViDiDesignerCommandLineOptions = CommandLineParser.Parse<ViDiDesignerCommandLineOptions>(args, ViDiDesignerCommandLineOptions, false);
            // Without either GPU licence an enabled memory override aborts startup; the size alone
            // does not.
            if (!(Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.ViDiRuntimeGPU) || Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.ViDiRuntimeGPUGO)))
            {
                // Reads the value after command-line parsing, so either a saved project or an
                // argument can trigger the abort.
                if (OptimizedGpuMemoryOverride)
                {
                    throw new AbortStartupException(Resources.OptimizedGpuMemoryMissingLicense, true);
                }
            }
        }

        /// <summary>
        /// Called when the service is loaded.
        /// </summary>
        protected override void OnLoaded()
        {
            base.OnLoaded();
            // Runs after the base load so command-line values win over values restored from the
            // project.
            OverrideCurrentValueWithCommandLine();
        }

        /// <summary>
        /// Called when a new project is loaded.
        /// </summary>
        protected override void OnNewProjectStarted()
        {
            base.OnNewProjectStarted();
            // A new project resets saved state, so the command line is applied again on top of it.
            OverrideCurrentValueWithCommandLine();
        }

        protected ViDiDesignerCommandLineOptions ViDiDesignerCommandLineOptions { get; set; }

        /// <summary>
        /// The amount of GPU memory to use for optimized runtimes in MB.
        /// </summary>
        [Saved]
        public uint OptimizedGpuMemoryMegaBytes
        {
            // Megabyte value lives in the options object, so saving and the command line share one
            // source.
            get => ViDiDesignerCommandLineOptions.OptimizedGpuMemoryMegaBytes.Value;
            set => ViDiDesignerCommandLineOptions.OptimizedGpuMemoryMegaBytes.Value = value;
        }

        /// <summary>
        /// Overrides the amount of GPU memory that should be allocated for optimized runtimes.  Normally,
        /// the amount of GPU memory is obtained from the workspace itself.  This setting overrides that value.
        /// </summary>
        [Saved]
        public bool OptimizedGpuMemoryOverride
        {
            get => ViDiDesignerCommandLineOptions.OptimizedGpuMemoryOverride.Value == ViDi2.OptimizedGpuMemoryOverride.Enabled;
            set 
            {
                ViDiDesignerCommandLineOptions.OptimizedGpuMemoryOverride.Value = value ? ViDi2.OptimizedGpuMemoryOverride.Enabled : ViDi2.OptimizedGpuMemoryOverride.Disabled;
                // Only this property raises a change notification; setting the megabyte count does
                // not.
                OnPropertyChanged(nameof(OptimizedGpuMemoryOverride));
            }
        }

        /// <summary>
        /// Byte value derived by the options class; this is what the runtime control receives.
        /// </summary>
        internal ulong OptimizedGpuMemoryBytes => ViDiDesignerCommandLineOptions.OptimizedGpuMemoryBytes;

        /// <summary>
        /// Whether the local training device connects at all.
        /// </summary>
        public bool ConnectLocalTrainingDevice => ViDiDesignerCommandLineOptions.LocalTraining.Value;

        /// <summary>
        /// Folder of the local training workspaces; by default one under the user's local application data.
        /// </summary>
        public Uri WorkspacesPath => new Uri(ViDiDesignerCommandLineOptions.WorkspacesDirectory.Value
            ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DeepLearning", "Workspaces"));

        /// <summary>
        /// GPUs for training as given: indices such as "0,1", or "-1" or "CPU" for none.
        /// </summary>
        public string GpuDisplayString => ViDiDesignerCommandLineOptions.GpuDevices.Value;

        public ViDi2.GpuMode GpuMode => ViDiDesignerCommandLineOptions.GpuMode.Value;

        public System.Collections.Generic.IEnumerable<int> GpuList => ViDi2.Helper.ToDeviceList(GpuDisplayString);

        public bool ActivateDebugLogs => ViDiDesignerCommandLineOptions.DebugLogging.Value;

        protected override string GetServiceName()
        {
            return ServiceName;
        }
    }
}
