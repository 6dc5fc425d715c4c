using Cognex.Designer.Core;
using System;

namespace Cognex.Designer.DeepLearning.Internal
{
    /// <summary>
    /// Provides access to the source of a reference.
    /// </summary>
    /// <typeparam name="T">The type of the source of the reference.</typeparam>
    public interface IReference<T>
    {
        #region Properties

        /// <summary>
        /// The address of the source of the reference.
        /// </summary>
        string Address { get; set; }

        /// <summary>
        /// The source of the reference (may not be set).
        /// </summary>
        T Source { get; }

        #endregion

        #region Events

        /// <summary>
        /// Event raised when the source of the reference has connected.
        /// </summary>
        event EventHandler Connected;
        
        /// <summary>
        /// Event raised when the source of the reference has disconnected.
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// Event raised when the source of the reference has changed it's name.
        /// </summary>
        event EventHandler<NameChangedEventArgs> NameChanged;

        #endregion
    }
}
