using Cognex.Designer.Core.ObjectModel;
using Cognex.Designer.Sequences;
using ViDi2;

namespace Cognex.Designer.DeepLearning
{

    public class MarkingInputPin : Pin, IPinAccessControl
    {
        /// <summary>
        /// The constructor registers the pin in block.Inputs under its name, so creating it is
        /// enough to attach it to the block.
        /// </summary>
        public MarkingInputPin(string name, IBlock block) : base(name, typeof(IMarking), block)
        {
            IsInput = true;
            block.Inputs.Add(name, this);
        }

        #region pin access control

        public bool CanAssignToTag()
        {
            return true;
        }

        // Return true if 'inputPin' can be connected to this pin.
        public bool CanConnectLink(Pin inputPin)
        {
            // Links are accepted only from deep-learning blocks whose tool is not a marking tool.
            // Any other source, including a block of a different kind, is refused.
            return inputPin.Parent is DeepLearningBlockBase d && d.ToolType != ToolType.Marking;
        }

        // Return true if this pin can be deleted.
        public bool CanDelete()
        {
            return true;
        }

        // Return true if the link between this pin and 'connectedPin'
        // can be removed.
        public bool CanDisconnectLink(Pin connectedPin)
        {
            return true;
        }

        public bool CanDisconnectTag()
        {
            return true;
        }

        // Return true if this pin can be edited.
        public bool CanEdit()
        {
            return true;
        }
        #endregion

    }
}
