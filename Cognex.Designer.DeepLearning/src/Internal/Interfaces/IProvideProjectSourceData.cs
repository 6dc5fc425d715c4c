namespace Cognex.Designer.DeepLearning.Internal.Interfaces
{
    /// <summary>
    /// Interface for objects that provides information from the project source
    /// </summary>
    internal interface IProvideProjectSourceData
    {
        /// <summary>
        /// NULL or empty string if the project has not been saved at all
        /// </summary>
        string LocalProjectPath { get; }
    }
}
