using Cognex.Designer.DeepLearning.Internal.Devices;

namespace Cognex.Designer.DeepLearning.Internal.Interfaces
{
    /// <summary>
    /// Provides a reference to a <see cref="IRuntimeDevice"/>
    /// </summary>
    internal interface IRuntimeDeviceReferenceService
    {
        /// <summary>
        /// Returns a reference to the <see cref="IRuntimeDevice"/>
        /// </summary>
        /// <returns>Reference to <see cref="IRuntimeDevice"/></returns>
        IReference<IRuntimeDevice> GetReference();
    }
}
