/*
 * Implements the file operations interface with direct System.IO File, Directory and Path calls,
 * so code that obtains IProvideFileOperations from the service locator can be given another
 * implementation instead.
 */
using System.IO;

namespace Cognex.Designer.DeepLearning.Internal
{
    internal class NetFileOperationsProvider : IProvideFileOperations
    {
        public bool DoesFileExist(string fileName)
        {
            return File.Exists(fileName);
        }

        public void CopyFile(string sourceFile, string destinationFile)
        {
            // This File.Copy overload does not overwrite and throws if the destination already
            // exists.
            File.Copy(sourceFile, destinationFile);
        }

        public bool DoesDirectoryExist(string directoryName)
        {
            return Directory.Exists(directoryName);
        }

        public void CreateDirectory(string directoryName)
        {
            Directory.CreateDirectory(directoryName);
        }

        public string CombinePaths(params string[] paths)
        {
            return Path.Combine(paths);
        }

        public void DeleteFile(string filePath)
        {
            // File.Delete does not throw for a missing file, but it does throw when the directory
            // is missing.
            File.Delete(filePath);
        }

        public string GetFileNameWithoutExtension(string filePath)
        {
            return Path.GetFileNameWithoutExtension(filePath);
        }
    }
}
