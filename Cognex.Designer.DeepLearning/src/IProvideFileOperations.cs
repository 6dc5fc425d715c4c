namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Interface for objects that perform file operations
    /// </summary>
    public interface IProvideFileOperations
    {
        /// <summary>
        /// Checks if a file exists
        /// </summary>
        /// <param name="fileName">File to check</param>
        /// <returns>Whether or not the file exists</returns>
        bool DoesFileExist(string fileName);

        /// <summary>
        /// Copies file to the destination overwriting all data in the destination file
        /// </summary>
        /// <param name="sourceFile">Where to copy from</param>
        /// <param name="destinationFile">Where to copy to</param>
        void CopyFile(string sourceFile, string destinationFile);

        /// <summary>
        /// Checks if a directory exists
        /// </summary>
        /// <param name="directoryName">Directory to check</param>
        /// <returns>Whether or not the directory exists</returns>
        bool DoesDirectoryExist(string directoryName);

        /// <summary>
        /// Creates a directory
        /// </summary>
        /// <param name="directoryName">The name of the directory to create</param>
        void CreateDirectory(string directoryName);

        /// <summary>
        /// Combine file paths
        /// </summary>
        /// <param name="paths">Paths to combine</param>
        /// <returns>Combined file path</returns>
        string CombinePaths(params string[] paths);

        /// <summary>
        /// Delete a file at a file path
        /// </summary>
        /// <param name="filePath">File path of the file to delete</param>
        void DeleteFile(string filePath);

        /// <summary>
        /// Gets the file name without the extension from a file path
        /// </summary>
        /// <param name="filePath">File path of the file to get the name from</param>
        /// <returns>The string name of the file</returns>
        string GetFileNameWithoutExtension(string filePath);
    }
}
