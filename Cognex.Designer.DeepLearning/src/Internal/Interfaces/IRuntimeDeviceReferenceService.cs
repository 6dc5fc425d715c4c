using Cognex.Designer.DeepLearning.Internal.Devices;

namespace Cognex.Designer.DeepLearning.Internal.Interfaces
{
    /// <summary>
    /// Provides a reference to a <see cref="IRuntimeDevice"/>: it follows the runtime device through
    /// connect, disconnect and rename events.
    /// </summary>
    public interface IRuntimeDeviceReferenceService
    {
        /// <summary>
        /// Returns a reference to the <see cref="IRuntimeDevice"/>
        /// </summary>
        /// <returns>Reference to <see cref="IRuntimeDevice"/></returns>
        IReference<IRuntimeDevice> GetReference();
    }
}
