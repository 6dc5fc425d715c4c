using Cognex.Designer.Core.ObjectModel;
using Cognex.Designer.Sequences;
using System;
using ViDi2.Common;

namespace Cognex.Designer.DeepLearning
{
    /// <summary>
    /// Input pin typed by the generic argument. It can be deleted and accepts a link from any pin.
    /// It cannot be edited or assigned to a tag, and its link cannot be removed on its own.
    /// </summary>
    public sealed class ImageInputPin<ImageType> : GenericPin<ImageType>, IPinAccessControl
    {
        public ImageInputPin()
        {
            Type = typeof(ImageType);
            IsInput = true;
        }

        #region Pin access control implementation

        public bool CanAssignToTag()
        {
            return false;
        }

        // Return true if 'inputPin' can be connected to this pin.
        public bool CanConnectLink(Pin inputPin)
        {
            return true;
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
            // Once linked, the only permission that changes the pin is deleting it.
            return false;
        }

        public bool CanDisconnectTag()
        {
            return false;
        }

        // Return true if this pin can be edited.
        public bool CanEdit()
        {
            return false;
        }

        #endregion
    }
}
