/*
 * Builds the explorer tooltip text for a local deep learning device. It shows name, runtime type,
 * optional library and wrapper versions, and status, one per line.
 */
using System;
using System.Composition;
using System.Text;

using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.DeepLearning.IDE.Properties;
using Cognex.Designer.IDE.Explorer.Internal;

namespace Cognex.Designer.DeepLearning.IDE
{
    /// <summary>
    /// Provides the local device tooltip
    /// </summary>
    [Export(typeof(ITooltipProvider<RuntimeLocalDevice>))]
    public class LocalDeviceTooltipProvider : ITooltipProvider<ILocalDevice>
    {
        /// <inheritdoc />
        public string GetTooltip(ILocalDevice nodeValue)
        {
            var sb = new StringBuilder();
            sb.AppendLine(Resources.Name + ": " + nodeValue.Name);
            // Uses the runtime class name, for example RuntimeLocalDevice, not the interface.
            sb.AppendLine(Resources.Type + ": " + nodeValue.GetType().Name);
            // Version lines are left out when the value is null or empty.
            if (!string.IsNullOrEmpty(nodeValue.LibraryVersion))
            {
                sb.AppendLine(Resources.LibraryVersion + ": " + nodeValue.LibraryVersion);
            }

            if (!string.IsNullOrEmpty(nodeValue.WrapperVersion))
            {
                sb.AppendLine(Resources.WrapperVersion + ": " + nodeValue.WrapperVersion);
            }

            // Append, not AppendLine, so the text has no trailing newline.
            sb.Append(Resources.Status + ": " + nodeValue.Status);

            return sb.ToString();
        }

        /// <inheritdoc />
        public string GetTooltip(object nodeValue)
        {
            // Any other type, and null, throws instead of returning an empty tooltip.
            if (!(nodeValue is ILocalDevice))
            {
                throw new ArgumentException("nodeValue");
            }

            return GetTooltip((ILocalDevice)nodeValue);
        }

    }
}
