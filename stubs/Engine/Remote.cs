// Stand-in for the engine library: remote controls. Connect parses "tcp://host:port" and opens a TCP
// connection there (the engine's Exception when nothing listens); the workspaces themselves are kept in memory here.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using ViDi2.Remote.Client;

namespace ViDi2.Remote.Client
{
    public interface IConnectionMonitor
    {
        event EventHandler ServerTimedOut;
        event EventHandler ServerConnectionRecovered;
    }

    public interface IRemoteControl
    {
        void Connect(string address);

        /// <summary>Connects within the timeout (5 seconds when null).</summary>
        void Connect(string address, TimeSpan? timeout);

        IConnectionMonitor ConnectionMonitor { get; }
    }

    internal sealed class ConnectionMonitor : IConnectionMonitor
    {
        public event EventHandler ServerTimedOut;
        public event EventHandler ServerConnectionRecovered;
    }

    /// <summary>The TCP connection to a server.</summary>
    internal sealed class ServerConnection : IDisposable
    {
        private TcpClient _client;

        public IConnectionMonitor Monitor { get; } = new ConnectionMonitor();

        public void Connect(string address, TimeSpan? timeout)
        {
            if (!Uri.TryCreate(address ?? "", UriKind.Absolute, out var uri) || uri.Scheme != "tcp" || uri.Port <= 0 || uri.Host.Length == 0)
                throw new InvalidArgumentException($"'{address}' is not a server address of the form tcp://host:port.");
            Dispose();
            var client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(uri.Host, uri.Port).Wait(timeout ?? TimeSpan.FromSeconds(5)))
                    throw new TimeoutException("the connection timed out");
            }
            catch (System.Exception e)
            {
                client.Close();
                var reason = (e as AggregateException)?.GetBaseException().Message ?? e.Message;
                throw new Exception($"Cannot connect to the server at {address}: {reason}", e);
            }
            _client = client;
        }

        public void Dispose()
        {
            _client?.Close();
            _client = null;
        }
    }
}

namespace ViDi2.Runtime.Remote.Client.Http
{
    public class HttpControl : IControl, IRemoteControl
    {
        private readonly ServerConnection _connection = new ServerConnection();
        private readonly RuntimeWorkspaces _workspaces = new RuntimeWorkspaces();

        public HttpControl(IImageFactory imageFactory)
        {
            ImageFactory = imageFactory ?? throw new InvalidArgumentException("The image factory is null.");
        }

        internal IImageFactory ImageFactory { get; }

        public void Connect(string address) => _connection.Connect(address, null);
        public void Connect(string address, TimeSpan? timeout) => _connection.Connect(address, timeout);
        public IConnectionMonitor ConnectionMonitor => _connection.Monitor;

        public IWorkspaceCollection Workspaces => _workspaces;
        ViDi2.IWorkspaceCollection ViDi2.IControl.Workspaces => _workspaces;
        public ILicense License => NoLicense.Instance;
        public IReadOnlyList<ComputeDevice> ComputeDevices => Helper.MachineDevices;
        public Version DotNETWrapperVersion => Training.EngineVersion.Wrapper;
        public Version CLibraryVersion => Training.EngineVersion.Library;

        public void Dispose() => _connection.Dispose();
    }
}

namespace ViDi2.Training.Remote.Client.Http
{
    public class HttpControl : IControl, IRemoteControl
    {
        private readonly ServerConnection _connection = new ServerConnection();
        private readonly TrainingWorkspaces _workspaces;

        public HttpControl(IImageFactory imageFactory)
        {
            ImageFactory = imageFactory ?? throw new InvalidArgumentException("The image factory is null.");
            _workspaces = new TrainingWorkspaces(this, null);
        }

        internal IImageFactory ImageFactory { get; }

        public void Connect(string address) => _connection.Connect(address, null);
        public void Connect(string address, TimeSpan? timeout) => _connection.Connect(address, timeout);
        public IConnectionMonitor ConnectionMonitor => _connection.Monitor;

        public IWorkspaceCollection Workspaces => _workspaces;
        ViDi2.IWorkspaceCollection ViDi2.IControl.Workspaces => _workspaces;
        public ILicense License => NoLicense.Instance;
        public IReadOnlyList<ComputeDevice> ComputeDevices => Helper.MachineDevices;
        public Version DotNETWrapperVersion => EngineVersion.Wrapper;
        public Version CLibraryVersion => EngineVersion.Library;

        public void Dispose()
        {
            _workspaces.WaitForAll();
            _connection.Dispose();
        }
    }
}
