/*
 * A pin that cannot be deleted or edited but can still be linked, unlinked and assigned to or
 * detached from tags. Each check returns a constant and ignores its argument.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Sequences;

namespace Cognex.Designer.DeepLearning
{
    public class IndestructiblePin : Pin, IPinAccessControl
    {
        public IndestructiblePin(string name, System.Type type, IBlock parent) : base(name, type, parent)
        {
        }

        public bool CanAssignToTag()
        {
            return true;
        }

        public bool CanConnectLink(Pin inputPin)
        {
            return true;
        }

        public bool CanDelete()
        {
            return false;
        }

        public bool CanDisconnectLink(Pin connectedPin)
        {
            return true;
        }

        public bool CanDisconnectTag()
        {
            return true;
        }

        public bool CanEdit()
        {
            return false;
        }
    }
}
