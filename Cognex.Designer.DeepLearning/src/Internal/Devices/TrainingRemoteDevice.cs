/*
 * Remote training device that talks to a training server over HTTP at the saved server address.
 * Construction requires the remote trainer license. Connecting creates an HTTP control, hooks the
 * connection monitor's timeout and recovery events, then connects. Those events keep the
 * isConnected flag, the status text and the connect or disconnect notifications in step. As a
 * result, the device reports its connection state from that flag rather than from whether a
 * control exists.
 */
using System;
using System.Composition;
using Cognex.Designer.Core;
using Cognex.Designer.Core.Internal;
using Cognex.Designer.DeepLearning.Properties;
using Cognex.Designer.Devices.Internal;
using ViDi2.Remote.Client;
using ViDi2.Training.Remote.Client.Http;
using ViDi2.UI;

namespace Cognex.Designer.DeepLearning.Internal.Devices
{
   [TypeName("TrainingRemoteDevice")]
   [Category(typeof(Resources), "DeepLearning")]
   [Parameter(typeof(Resources), -98, "ServerAddress", "ServerAddress", typeof(string), "tcp://localhost:46892", "string"  )]
   public class TrainingRemoteDevice : TrainingDevice, IRemoteDevice
   {
      private DeviceService _deviceService;
      /// <summary>
      /// Set to true once Connect returns, then flipped by the monitor events. InternalIsConnected
      /// reads it.
      /// </summary>
      private bool isConnected;

      [ImportingConstructor]
      public TrainingRemoteDevice(DeviceService deviceService)
      {
         if (!ViDi2.Common.Dongle.Instance.TestViDiProductCode(ViDi2.Common.Dongle.ProductCode.RemoteTrainer))
         {
            throw new AbortStartupException(Resources.MissingLicense, true);
         }
         _deviceService = deviceService;
      }

      /// <summary>
      /// Passed unchanged to Connect, so a loaded value is used at the next connect.
      /// </summary>
      [Saved]
      public string ServerAddress
      {
         get;
         set;
      }

      [Saved]
      public string WrapperVersion
      {
         get
         {
            return control != null ? control.DotNETWrapperVersion.ToString() : null;
         }
         set
         {
         }
      }

      /// <summary>
      /// Always null for this device; the setter discards any loaded value.
      /// </summary>
      [Saved]
      public string LibraryVersion
      {
         get
         {
            return null;
         }
         set
         {
         }
      }


      /// <summary>
      /// Reports that reconnecting is allowed for this device type.
      /// </summary>
      public override bool CanReconnect()
      {
         return true;
      }

      protected override void InternalConnect()
      {
         if (control == null)
         {
            try
            {
               // The handlers capture this device. After a timeout the control stays set, so
               // InternalConnect will not rebuild it, and a later recovery restores the connected
               // state on its own.
               EventHandler timedOut = (o, e) =>
               {
                  isConnected = false;
                  _status = Resources.CannotConnectToServiceTimeout;
                  NotifyDisconnected();
               };
               EventHandler recovered = (o, e) =>
               {
                  isConnected = true;
                  _status = "OK";
                  NotifyConnected();
               };
               control = new HttpControl(WpfImage.Factory);
               //Bind the connection changed event
               var remoteControl = control as IRemoteControl;
               // Handlers are attached before Connect. If Connect throws, the catch disposes the
               // control that holds them.
               remoteControl.ConnectionMonitor.ServerTimedOut += timedOut;
               remoteControl.ConnectionMonitor.ServerConnectionRecovered += recovered;

               remoteControl.Connect(ServerAddress, null);
               // Reached only when Connect does not throw.
               isConnected = true;
            }
            catch (Exception ex)
            {
               _status = ex.Message;
               // The failed control is dropped, so a later connect creates and connects a new one.
               control?.Dispose();
               control = null;
               throw ex;
            }
         }

         base.InternalConnect();
      }

      protected override bool InternalCheck()
      {
         return control != null;
      }

      /// <summary>
      /// Unlike InternalCheck, this follows the flag. A timed-out device still has a control but
      /// reports that it is not connected.
      /// </summary>
      protected override bool InternalIsConnected()
      {
         return isConnected;
      }

      /// <summary>
      /// Has the same effect as the timedOut handler built in InternalConnect: it clears the flag,
      /// sets the timeout status, then notifies listeners.
      /// </summary>
      private void Utility_ServerTimedOut(object o, EventArgs e)
      {
         isConnected = false;
         _status = Resources.CannotConnectToServiceTimeout;
         NotifyDisconnected();
      }

      /// <summary>
      /// Matches the recovered handler: it sets the flag, resets the status to OK, then notifies
      /// listeners of the connection.
      /// </summary>
      private void Utility_ServerConnectionRecovered(object o, EventArgs e)
      {
         isConnected = true;
         _status = "OK";
         NotifyConnected();
      }
   }
}
