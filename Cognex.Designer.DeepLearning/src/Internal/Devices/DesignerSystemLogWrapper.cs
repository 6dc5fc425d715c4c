using Cognex.Designer.Core;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// limits usages of and allows us to test the SystemLog class
    /// </summary>
    internal class DesignerSystemLogWrapper
    {
        /// <summary>
        /// writes a message to the logger
        /// </summary>
        /// <param name="message">the message to be written</param>
        internal virtual void Write(string message)
        {
            // Virtual so tests can substitute a recorder for the static system log.
            SystemLog.Write(message);
        }
    }
}
