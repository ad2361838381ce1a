// Stand-in for SuperSocket.WebSocket (SuperSocket's WebSocket server library), which no registry here serves.
// It holds only the members that Core's WebServer.cs and Client.cs use, and hands the WebSocket protocol
// to the served package WebSocketSharp-netstandard.
using System;
using System.Net;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using WebSocketSharp.Server;

namespace SuperSocket.SocketBase
{
    /// <summary>
    /// Maps a SuperSocket-style server API onto a WebSocketSharp server: Start registers one
    /// service at the root path, and its sessions forward open, text, binary and close callbacks to
    /// the server's events. Messages longer than MaxRequestLength close the session, and sessions
    /// that close while Stop is running are reported as ServerShutdown.
    /// </summary>
    public enum SocketMode { Tcp }

    public enum CloseReason { ServerShutdown, ServerClosing, ClientClosing, ProtocolError }

    public delegate void SessionHandler<TSession>(TSession session);

    public delegate void SessionHandler<TSession, TParam>(TSession session, TParam value);
}

namespace SuperSocket.SocketBase.Config
{
    public class RootConfig
    {
    }

    public class ServerConfig
    {
        public string Name { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        public SocketMode Mode { get; set; }
        public int MaxRequestLength { get; set; }
    }
}

namespace SuperSocket.WebSocket
{
    public class WebSocketSession : WebSocketBehavior
    {
        internal WebSocketServer Server;
        private CloseReason _closeReason = CloseReason.ClientClosing;

        public string SessionID => ID;

        public string Origin => Context.Origin;

        public new void Send(string message) => base.Send(message);

        public void Close() => Close(CloseReason.ServerClosing);

        internal void Close(CloseReason reason)
        {
            _closeReason = reason;
            Sessions.CloseSession(ID);
        }

        protected override void OnOpen() => Server.OnNewSessionConnected(this);

        protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
        {
            if (e.RawData.Length > Server.Config.MaxRequestLength)
                Close(CloseReason.ProtocolError);
            else if (e.IsText)
                Server.OnNewMessageReceived(this, e.Data);
            else
                Server.OnNewDataReceived(this, e.RawData);
        }

        protected override void OnClose(WebSocketSharp.CloseEventArgs e)
        {
            Server.OnSessionClosed(this, Server.Stopping ? CloseReason.ServerShutdown : _closeReason);
        }
    }

    public class WebSocketServer : IDisposable
    {
        private WebSocketSharp.Server.WebSocketServer _server;

        internal ServerConfig Config { get; private set; }
        internal bool Stopping { get; private set; }

        public event SessionHandler<WebSocketSession> NewSessionConnected;
        public event SessionHandler<WebSocketSession, string> NewMessageReceived;
        public event SessionHandler<WebSocketSession, byte[]> NewDataReceived;
        public event SessionHandler<WebSocketSession, CloseReason> SessionClosed;

        public bool Setup(RootConfig rootConfig, ServerConfig config)
        {
            Config = config;
            return config.Port > 0 && config.Port <= IPEndPoint.MaxPort
                && (config.Ip == "Any" || IPAddress.TryParse(config.Ip, out _));
        }

        public bool Start()
        {
            var address = Config.Ip == "Any" ? IPAddress.Any : IPAddress.Parse(Config.Ip);
            _server = new WebSocketSharp.Server.WebSocketServer(address, Config.Port);
            _server.AddWebSocketService<WebSocketSession>("/", session => session.Server = this);
            _server.Start();
            // Start always returns true here and lets a failing listener throw, whereas
            // SuperSocket returns false when a server fails to start.
            return true;
        }

        public void Stop()
        {
            if (_server == null)
                return;
            Stopping = true;
            _server.Stop();
            _server = null;
            Stopping = false;
        }

        public void Dispose() => Stop();

        internal void OnNewSessionConnected(WebSocketSession session) => NewSessionConnected?.Invoke(session);
        internal void OnNewMessageReceived(WebSocketSession session, string message) => NewMessageReceived?.Invoke(session, message);
        internal void OnNewDataReceived(WebSocketSession session, byte[] data) => NewDataReceived?.Invoke(session, data);
        internal void OnSessionClosed(WebSocketSession session, CloseReason reason) => SessionClosed?.Invoke(session, reason);
    }
}
