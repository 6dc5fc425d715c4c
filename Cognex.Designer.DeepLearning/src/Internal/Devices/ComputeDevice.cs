using Cognex.Designer.Core;
using Cognex.Designer.Devices;
using System;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    /// <summary>
    /// Abstract base class for compute device
    /// </summary>
    public abstract class ComputeDevice<T> : Device where T : IDisposable
    {
        /// <summary>
        /// Object to wrap designer SystemLog write method
        /// </summary>
        internal DesignerSystemLogWrapper SystemLogger { get; set; } = new DesignerSystemLogWrapper();

        /// <summary>
        /// Default constructor
        /// </summary>
        protected ComputeDevice()
        {
        }

        /// <summary>
        /// ViDiPlugin SDK control
        /// </summary>
        public T Control => control;

        /// <summary>
        /// indicates if the controller/device is in a state to where the control is available
        /// </summary>
        [Saved]
        public string Status
        {
            // Reads the backing field that connection failures overwrite, so a failed connect
            // shows its error message here instead of "OK".
            get => _status;

            // Setter intentionally ignores input; it exists only so the saved attribute can
            // round-trip without changing the live status.
            set { }
        }

        /// <summary>
        /// Check if we can connect to the device
        /// </summary>
        /// <returns>true if we can connect</returns>
        protected override bool InternalCheck()
        {
            return control != null;
        }

        /// <summary>
        /// Connected means the control exists; the base class tracks no separate flag.
        /// </summary>
        protected override bool InternalIsConnected()
        {
            return control != null;
        }

        /// <summary>
        /// Disconnect from the control
        /// </summary>
        protected override void InternalDisconnect()
        {
            if (control != null)
            {
                // Dispose before clearing the field so the native control is released exactly
                // once; a second disconnect finds null and skips this block.
                control.Dispose();
                control = default(T);
            }

            base.InternalDisconnect();
            // Raised after the base disconnect so listeners read IsConnected as false.
            OnPropertyChanged(nameof(IsConnected));
        }

        protected T control;

        protected string _status = "OK";
    }
}
