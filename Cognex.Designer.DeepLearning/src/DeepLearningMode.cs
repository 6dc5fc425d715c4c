/*
 * Lists the modes a deep learning sub-task or block can be in; only Acquire, Run and Record carry
 * resource display names.
 */
using Cognex.Designer.Core;
using Cognex.Designer.DeepLearning.Properties;

namespace Cognex.Designer.DeepLearning
{
   public enum DeepLearningMode
   {
      [DisplayName(typeof(Resources), "Acquire")]
      Acquire,

      [DisplayName(typeof(Resources), "Run")]
      Run,

      [DisplayName(typeof(Resources), "Record")]
      Record,

      Tweaking,

      Train,

      /// <summary>
      /// Blocks skip their execution.
      /// </summary>
      None,

      Add,

      Invalid,

      Remote,
   }
}
