using Cognex.Designer.Core;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// Interface for local (in-process) ViDi device.
    /// </summary>
    public interface ILocalDevice : IApplicationComponent
    {
        /// <summary>
        /// GPU memory settings that apply when this device connects; the implementation resolves
        /// them from the component register.
        /// </summary>
        LocalDeviceParametersService Parameters { get; }

        /// <summary>
        /// Major.Minor version of the library version currently used
        /// </summary>
        string LibraryVersion { get; set; }
        /// <summary>
        /// indicates if the controller/device is in a state to where the control is available
        /// </summary>
        string Status { get; set; }
        /// <summary>
        /// Major.Minor version of the Open Graph API DotNET wrapper currently used
        /// </summary>
        string WrapperVersion { get; set; }
        /// <summary>
        /// Localized name of this component.
        /// </summary>
        string Name { get; set; }
    }
}
