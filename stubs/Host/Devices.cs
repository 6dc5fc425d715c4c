// Stand-in for the host's SDK: devices (hardware components the host connects and disconnects).
using System;
using System.ComponentModel;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;

namespace Cognex.Designer.Devices
{
    public abstract class Device : IApplicationComponent, IHandleOwner, INotifyPropertyChanged
    {
        public ComponentHandle Handle { get; private set; }
        ComponentHandle IHandleOwner.Handle { get => Handle; set => Handle = value; }
        public string Name { get; set; }
        public string UID => GetUID();
        public bool IsConnected => InternalIsConnected();
        public bool IsReady => InternalCheck();

        public event EventHandler Connected;
        public event EventHandler Disconnected;
        public event PropertyChangedEventHandler PropertyChanged;

        public void Connect() => InternalConnect();
        public void Disconnect() => InternalDisconnect();
        public virtual bool CanReconnect() => false;

        protected abstract bool InternalCheck();
        protected abstract bool InternalIsConnected();
        protected abstract string GetUID();
        protected virtual void InternalConnect() => NotifyConnected();
        protected virtual void InternalDisconnect() => NotifyDisconnected();

        protected void NotifyConnected() => Connected?.Invoke(this, EventArgs.Empty);
        protected void NotifyDisconnected() => Disconnected?.Invoke(this, EventArgs.Empty);
        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        public virtual void Adding() { }
        public virtual void Added() { }
        public virtual void Removing() { }
        public virtual void Removed() { }
    }
}

namespace Cognex.Designer.Devices.Internal
{
    /// <summary>The host's device service, handed to devices that import it.</summary>
    public class DeviceService { }
}
