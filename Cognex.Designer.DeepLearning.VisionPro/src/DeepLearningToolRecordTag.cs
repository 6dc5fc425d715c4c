/*
 * A record tag that also carries the name of one tool, fixed when the tag is built.
 */
using Cognex.Designer.Core;

namespace Cognex.Designer.DeepLearning.VisionPro
{
  public class DeepLearningToolRecordTag : DeepLearningTag
  {
    public DeepLearningToolRecordTag(IApplicationComponent owner, string toolName) : base(owner)
    {
      ToolName = toolName;
    }

    public string ToolName { get; }
  }
}
