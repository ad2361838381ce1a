/*
 * Hosts a WebSocket server that keeps connected clients keyed by session ID and turns each text
 * message into an action that it executes. Initialize must run first, because it creates the
 * client list and socket server that Start, Stop, Info and GetClient use, and it attaches the
 * session handlers. Every access to the client list locks the list itself, and action execution is
 * serialized through one static mutex. Progress is reported through the
 * ServerDisplayMessageToScreen event.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using SuperSocket.SocketBase.Config;
using SuperSocket.WebSocket;

namespace Core
{
    public class WebServer : IDisposable
    {
        public enum Status
        {
            Inactive = 0,
            Active = 1
        };

        /// <summary>
        /// Static, so action executions from every session and every WebServer in the process run
        /// one at a time.
        /// </summary>
        private static Mutex mutex = new Mutex();

        private WebSocketServer _wsServer;
        private ILogger _logger;
        /// <summary>
        /// Keyed by SessionID; the dictionary itself is the lock object for all reads and writes.
        /// </summary>
        private Dictionary<string, Client> _clients;
        private bool _disposed;
        private string _logfile;
        private int _port;
        private int _maxRequestLengthValue;
        private int _maxClients;
        private AbstractWebServerMessage _messageObject;
        /// <summary>
        /// Guards the server's own log file; the next lock is shared by the logs of every action.
        /// </summary>
        private object WebServerFileLoggerLock = new object();
        private object ActionsFileLoggerLock = new object();

        public int ServerStatus { get; set; }

        public delegate void ServerDisplayMessageToScreenEventHandler(object source, MessageEventArgs args);

        public event ServerDisplayMessageToScreenEventHandler ServerDisplayMessageToScreen;

        public WebServer(AbstractWebServerMessage messageObject)
        {
            _messageObject = messageObject;
        }

        public void Initialize()
        {
            // A missing or non-numeric port, client limit or request length throws here, before
            // any server object exists.
            var config = new ConfigurationWebSocket();
            // The folder and file name are joined directly, so the folder value needs its own
            // trailing separator.
            _logfile = config.LogsFolder + config.LogFile;
            _port = config.PortValue;
            _maxRequestLengthValue = config.MaxRequestLengthValue;
            _maxClients = config.MaxClientsValue;

            try
            {
                _logger = new FileLogger(_logfile);
                _logger.Enable(WebServerFileLoggerLock);
                _clients = new Dictionary<string, Client>();

                _wsServer = new WebSocketServer();

                var serverConfig = new ServerConfig
                {
                    Name = "SuperWebSocket",
                    Ip = "Any",
                    Port = _port,
                    Mode = SuperSocket.SocketBase.SocketMode.Tcp,
                    MaxRequestLength = _maxRequestLengthValue
                };

                // A false return raises a WSocketException without a message, before any handler
                // is attached.
                if (!_wsServer.Setup(new RootConfig(), serverConfig))
                {
                    throw new WSocketException();
                }

                _wsServer.NewSessionConnected += WsServerOnNewSessionConnected;
                _wsServer.NewMessageReceived += WsServerOnNewMessageReceived;
                _wsServer.NewDataReceived += WsServerOnNewDataReceived;
                _wsServer.SessionClosed += WsServerOnSessionClosed;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The localized template receives the status name, the client count and the limit as
        /// arguments 0 to 2, and backslash-n pairs in it become real newlines.
        /// </summary>
        public string Info()
        {
            lock (_clients)
            {
                return string.Format(Dictionary.Get("server_info"),
                    (Status)ServerStatus, _clients.Count, _maxClients).Replace("\\n","\n");
            }
        }

        public void Start()
        {
            ServerStatus = (int)Status.Active;
            _wsServer.Start();
            OnServerDisplayMessageToScreen(Dictionary.Get("server_started"));
        }

        public void Stop()
        {
            ServerStatus = (int)Status.Inactive;
            // Clearing first means any later SessionClosed for these sessions finds nothing to
            // remove, which Dictionary.Remove tolerates by returning false.
            lock (_clients)
            {
                _clients.Clear();
            }
            _wsServer.Stop();
            OnServerDisplayMessageToScreen(Dictionary.Get("server_stopped"));
        }

        /// <summary>
        /// Throws KeyNotFoundException with localized text for an unknown session ID.
        /// </summary>
        public Client GetClient(string sessionID)
        {
            lock (_clients)
            {
                if (!_clients.TryGetValue(sessionID, out var client))
                {
                    throw new KeyNotFoundException(Dictionary.Get("client_not_in_list"));
                }
                return client;
            }
        }

        //IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _wsServer?.Dispose();
            }

            _disposed = true;
        }

        protected virtual void OnServerDisplayMessageToScreen(string msg)
        {
            ServerDisplayMessageToScreen?.Invoke(this, new MessageEventArgs() { Message = msg });
        }

        /// <summary>
        /// The check and the add happen under one lock, so two sessions arriving together cannot
        /// both take the last slot. With a limit of 10 and 10 clients held, the eleventh session is
        /// closed and logged. SuccessfulConnection runs outside the lock, and its exceptions are
        /// only logged.
        /// </summary>
        private void WsServerOnNewSessionConnected(WebSocketSession session)
        {
            Client client;
            lock (_clients)
            {
                if (_clients.Count >= _maxClients)
                {
                    session.Close();
                    _logger.LogError(string.Format(Dictionary.Get("max_clients_reached"), session.SessionID));
                    return;
                }
                _logger.LogInfo("Client connected, SessionID: " + session.SessionID + " StartTime(" + session.StartTime +
                                ")");
                client = new Client(_logger, session, session.SessionID, session.StartTime, _messageObject);
                _clients.Add(session.SessionID, client);
            }
            OnServerDisplayMessageToScreen(string.Format(Dictionary.Get("client_connected"), session.SessionID));


            try
            {
                client.SuccessfulConnection();

            }
            catch (Exception e)
            {
                _logger.LogError("error on successful conection: " + e.Message);
            }
        }

        private void WsServerOnSessionClosed(WebSocketSession session, SuperSocket.SocketBase.CloseReason value)
        {
            _logger.LogInfo("Session ended: " + session.SessionID + " Close Reason: " + value);
            lock (_clients)
            {
                _clients.Remove(session.SessionID);
            }
            OnServerDisplayMessageToScreen(string.Format(Dictionary.Get("client_disconnected"), session.SessionID));
        }

        /// <summary>
        /// Binary frames are only logged and are not dispatched as actions.
        /// </summary>
        private void WsServerOnNewDataReceived(WebSocketSession session, byte[] value)
        {
            _logger.LogInfo("Data Received: " + value + " from " + session.SessionID);
        }

        /// <summary>
        /// An unknown session or an unparseable message throws inside the outer try, where it is
        /// shown and logged, so no exception reaches the socket server.
        /// </summary>
        private void WsServerOnNewMessageReceived(WebSocketSession session, string value)
        {
            _logger.LogInfo("Message Received from " + session.SessionID + " session.Origin: " + session.Origin);
            try
            {
                var targetClient = GetClient(session.SessionID);
                var action = _messageObject.RetreiveActionFromMessage(value, session.Origin);
                if (action == null)
                {
                    throw new Exception("Resources.MalformattedServerAction");
                }
                // All actions share ActionsFileLoggerLock, so their log writes never interleave.
                action.EnableLogs(ActionsFileLoggerLock);

                // Subscribed before execution, so the client is notified when this action reports
                // completion.
                action.ActionCompleted += targetClient.ActionCompleted;

                try
                {
                    // Blocks until no other action is running; the finally below releases it after
                    // success or failure.
                    mutex.WaitOne();
                    _logger.LogInfo("Got mutex");
                    OnServerDisplayMessageToScreen(session.SessionID + Dictionary.Get("action_started")  + action.Type);
                    _logger.LogInfo("Execution started");
                    action.Execute();

                }
                catch (Exception exception)
                {
                    // Logged here, then rethrown so the outer handler also shows it on screen.
                    _logger.LogInfo(session.SessionID + Dictionary.Get("execution_failed") + exception.Message);
                    throw;
                }
                finally
                {

                    // The end message is raised before the mutex is released, so it comes before
                    // the next action's start message.
                    OnServerDisplayMessageToScreen(session.SessionID + Dictionary.Get("action_ended") + action.Type);
                    mutex.ReleaseMutex();
                    _logger.LogInfo("Released mutex mutex");
                }


            }
            catch (Exception exception)
            {                 
                OnServerDisplayMessageToScreen(session.SessionID + ": Exception thrown: " + exception.Message);
                _logger.LogInfo(session.SessionID + ": OnNewMessageReceived: Exception thrown: " + exception.Message + " for session: " + session.SessionID);
            }
        }
    }
}
