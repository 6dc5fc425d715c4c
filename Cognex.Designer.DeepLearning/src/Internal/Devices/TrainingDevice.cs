/*
 * A compute device over the training IControl whose UID is "TrainingDevice:" followed by the
 * instance hash code, so separate instances normally get different UIDs.
 */
using System.Composition;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.Core.Tags;
using Cognex.Diagnostics;
using ViDi2.Common;
using ViDi2.Training;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    public class TrainingDevice : ComputeDevice<IControl>
    {
        protected override string GetUID()
        {
            return string.Format("TrainingDevice:{0}", GetHashCode());
        }
    }
}
