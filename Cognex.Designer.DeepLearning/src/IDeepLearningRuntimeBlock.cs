using Cognex.Designer.DeepLearning.Internal.Devices;
using System.ComponentModel;
using ViDi2;
using ViDi2.Runtime;

namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Interface for a runtime block in which deep learning is executed
    /// </summary>
    public interface IDeepLearningRuntimeBlock : Core.IApplicationComponent, INotifyPropertyChanged, IUploadRuntimeWorkspaces
    {
        /// <summary>
        /// The internal control of the runtime device
        /// </summary>
        ViDi2.Runtime.IControl Control { get; }

        /// <summary>
        /// Accepted input Image if set
        /// </summary>
        IImage Image { get; }

        /// <summary>
        /// Runtime device responsible for executing
        /// </summary>
        IRuntimeDevice RuntimeDevice { get; }

        /// <summary>
        /// Input sample for execution
        /// </summary>
        ISample Sample { get; }

        /// <summary>
        /// The workspace loaded onto the runtime block
        /// </summary>
        ViDi2.Runtime.IWorkspace Workspace { get; }

        /// <summary>
        /// Name of the workspace loaded onto the runtime block
        /// </summary>
        string WorkspaceName { get; }

        /// <summary>
        /// Method to execute deep learning 
        /// </summary>
        void Execute();
    }
}
