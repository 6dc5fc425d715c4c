/*
 * Adds no members to InputsBlock; only its attributes differ, giving a fixed type name and
 * requiring a DeepLearningSubTaskBase container.
 */
using System.Composition;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal.Attributes;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal.Blocks;

namespace Cognex.Designer.DeepLearning
{
  [Managed]
  [TypeName("DeepLearningInputsBlock")]
  [RequiredContainer(typeof(DeepLearningSubTaskBase))]
  public class DeepLearningInputsBlock : InputsBlock
  {
  }
}
