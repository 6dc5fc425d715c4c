namespace Cognex.Designer.DeepLearning.Internal.Interfaces
{
    /// <summary>
    /// Interface for objects that house a deep learning manager
    /// </summary>
    internal interface IDeepLearningServiceProvider
    {
        /// <summary>
        /// Gets the deep learning service
        /// </summary>
        /// <returns></returns>
        IDeepLearningService GetService();
    }
}
