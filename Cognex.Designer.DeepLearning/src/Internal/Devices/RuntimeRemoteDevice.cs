/*
 * A runtime device that works through a remote server over HTTP at the saved ServerAddress.
 * Construction throws AbortStartupException unless the licence dongle grants the remote product
 * code. InternalConnect creates and connects an HttpControl once, hooks its connection monitor so
 * timeouts and recoveries set the isConnected flag, status text and notifications, then passes on
 * to the base connect. InternalIsConnected reports only that flag.
 */
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Diagnostics;
using System;
using ViDi2.Common;
using ViDi2.Remote.Client;
using ViDi2.Runtime.Local;
using ViDi2.Runtime.Remote.Client.Http;
using ViDi2.UI;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
    [TypeName("RuntimeRemoteDevice"), Category(typeof(Properties.Resources), "DeepLearning")]
    [Parameter(typeof(Properties.Resources), -98, "ServerAddress", "ServerAddress", typeof(string), "tcp://localhost:46893", "string")]
    public class RuntimeRemoteDevice : RuntimeDevice, IRemoteDevice
    {
        [Saved]
        public string ServerAddress { get; set; }

        bool isConnected;
        public RuntimeRemoteDevice()
        {
            if (!Dongle.Instance.TestViDiProductCode(Dongle.ProductCode.AdvancedPlus_Remote))
                throw new AbortStartupException(Properties.Resources.MissingLicense, true);
        }

        /// <summary>
        /// Reconnect is always allowed; a reconnect reuses the existing control, as InternalConnect
        /// shows.
        /// </summary>
        public override bool CanReconnect()
        {
            return true;
        }

        protected override void InternalConnect()
        {
            // The HTTP control and its monitor handlers are created only once a connect succeeds.
            // Later reconnects reuse them, so the handlers are never attached twice.
            if (control == null)
            {
                EventHandler timedOutHandler = (o, e) =>
                {
                    // Runs when the monitor reports a timeout; InternalIsConnected then returns
                    // false until the recovered handler fires.
                    isConnected = false;
                    _status = Properties.Resources.CannotConnectToServiceTimeout;
                    NotifyDisconnected();
                };

                EventHandler recoveredHandler = (o, e) =>
                {
                    isConnected = true;
                    _status = "OK";
                    NotifyConnected();
                };

                control = new HttpControl(WpfImage.Factory);
                try
                {
                    (control as IRemoteControl).Connect(ServerAddress);
                }
                catch
                {
                    // The failed control is dropped, so a later connect creates and connects a new one.
                    control.Dispose();
                    control = null;
                    throw;
                }

                (control as IRemoteControl).ConnectionMonitor.ServerTimedOut += timedOutHandler;
                (control as IRemoteControl).ConnectionMonitor.ServerConnectionRecovered += recoveredHandler;

                // Set only after Connect returned without throwing and both handlers are attached.
                isConnected = true;
            }

            // Reached on every connect, including reconnects where control already exists.
            base.InternalConnect();
        }

        protected override bool InternalIsConnected()
        {
            return isConnected;
        }

        /// <summary>
        /// Both version properties always read null and ignore writes.
        /// </summary>
        public string LibraryVersion { get => null; set { } }

        public string WrapperVersion { get => null; set {  } }
    }
}
