/*
 * Registers icon providers for the four runtime and training, local and remote device types. Each
 * one keeps a settable Subject and returns a null ImageSource from GetIcon, so none of them
 * supplies an image.
 */
using System.Windows.Media;
using Cognex.Designer.DeepLearning.Internal.Devices;
using Cognex.Designer.IDE.Internal;
using System.Composition;


namespace Cognex.Designer.VisionPro.IDE.Exports.IconProviders
{
    /// <summary>
    /// Exported under the closed generic interface for RuntimeLocalDevice, so it is discovered per
    /// device type.
    /// </summary>
    [Export(typeof(IIconProvider<RuntimeLocalDevice>))]
    class RuntimeLocalDeviceIconProvider: IIconProvider<RuntimeLocalDevice>
    {
        #region IIconProvider<RuntimeLocalDevice> implementation
                
        /// <summary>
        /// Stored as given; GetIcon does not read it.
        /// </summary>
        public object Subject { get; set; }

        public ImageSource GetIcon()
        {
            return null;
        }
        #endregion        
    }

    /// <summary>
    /// Same shape as the provider above, exported for RuntimeRemoteDevice.
    /// </summary>
    [Export(typeof(IIconProvider<RuntimeRemoteDevice>))]
    class RuntimeRemoteDeviceIconProvider : IIconProvider<RuntimeRemoteDevice>
    {
        #region IIconProvider<RuntimeRemoteDevice> implementation
                
        public object Subject { get; set; }

        public ImageSource GetIcon()
        {
            return null;
        }
        #endregion        
    }

    /// <summary>
    /// Same shape, exported for TrainingRemoteDevice.
    /// </summary>
    [Export(typeof(IIconProvider<TrainingRemoteDevice>))]
    class TrainingRemoteDeviceIconProvider : IIconProvider<TrainingRemoteDevice>
    {
        #region IIconProvider<TrainingRemoteDevice> implementation
                
        public object Subject { get; set; }

        public ImageSource GetIcon()
        {
            return null;
        }
        #endregion        
    }

    /// <summary>
    /// Same shape, exported for TrainingLocalDevice.
    /// </summary>
    [Export(typeof(IIconProvider<TrainingLocalDevice>))]
    class TrainingLocalDeviceIconProvider : IIconProvider<TrainingLocalDevice>
    {
        #region IIconProvider<TrainingLocalDevice> implementation
                
        public object Subject { get; set; }

        public ImageSource GetIcon()
        {
            return null;
        }
        #endregion        
    }
}
