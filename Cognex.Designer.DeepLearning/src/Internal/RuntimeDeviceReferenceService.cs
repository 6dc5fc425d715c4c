/*
 * Hands out a single reference to the local runtime device per service instance. The reference is
 * created lazily on the first GetReference call, with its address set to
 * RuntimeLocalDevice.Address, and every later call returns that same object.
 */
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.Internal.Interfaces;
using System;

namespace Cognex.Designer.DeepLearning.Internal
{
    internal class RuntimeDeviceReferenceService : IRuntimeDeviceReferenceService
    {
        public IReference<IRuntimeDevice> GetReference()
        {
            return _reference.Value;
        }

        private Lazy<IReference<IRuntimeDevice>> _reference = new Lazy<IReference<IRuntimeDevice>>(() => new Reference<IRuntimeDevice>
        {
            Address = RuntimeLocalDevice.Address
        });
    }
}
