/*
 * Looks up the deep learning service in the host register by its display name. GetService yields
 * null when the component found is not an IDeepLearningService.
 */
using Cognex.Designer.Core;
using static Cognex.Designer.Core.Internal.Host;
using Cognex.Designer.DeepLearning.Internal.Interfaces;
using Cognex.ServiceLocator;
using ViDi2.Common.Utilities;

namespace Cognex.Designer.DeepLearning.Internal
{
    internal class DeepLearningServiceProvider : IDeepLearningServiceProvider
    {
        public IDeepLearningService GetService()
        {
            return Register.GetComponent(DeepLearningService.DisplayName) as IDeepLearningService;
        }
    }
}
