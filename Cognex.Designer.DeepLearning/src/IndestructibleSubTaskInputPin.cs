/*
 * A sub-task in/out pin whose access rules allow assigning and disconnecting tags and connecting
 * and removing links from any pin, but refuse deletion and editing. The name, type and parent
 * block go straight to the SubTaskInOutBlockPin base.
 */
using System;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Tags;
using Cognex.Designer.Sequences;
using Cognex.Designer.Sequences.Internal;

namespace Cognex.Designer.DeepLearning
{
    public class IndestructibleSubTaskInputPin : SubTaskInOutBlockPin, IPinAccessControl
    {
        public IndestructibleSubTaskInputPin(string name, Type type, IBlock parent) : base(name, type, parent) { }

        public bool CanAssignToTag()
        {
            return true;
        }

        public bool CanConnectLink(Pin inputPin)
        {
            return true;
        }

        // Return true if this pin can be deleted.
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

        // Return true if this pin can be edited.
        public bool CanEdit()
        {
            return false;
        }

    }
}
