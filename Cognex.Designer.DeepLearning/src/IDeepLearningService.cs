namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Interface for a service that helps organize Runtime Blocks
    /// </summary>
    public interface IDeepLearningService
    {
        /// <summary>
        /// Adds a deep learning knowledgeable runtime block
        /// </summary>
        /// <param name="block">The runtime block to add</param>
        void AddRuntimeBlock(DeepLearningRuntimeBlockBase block);

        /// <summary>
        /// Removes a deep learning knowledgeable runtime block
        /// </summary>
        /// <param name="block">The runtime block to remove</param>
        void RemoveRuntimeBlock(DeepLearningRuntimeBlockBase block);
    }
}
