namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Interface for objects that can log error messages
    /// </summary>
    public interface ILogErrors
    {
        /// <summary>
        /// Logs a message to the error log
        /// </summary>
        /// <param name="message">Message to log</param>
        void LogError(string message);
    }
}
