/*
 * Represents one connected web-socket session and sends messages to it. ActionCompleted matches
 * PegasusAction's completion handler signature: it formats the finished action through the shared
 * message object and sends the result. SuccessfulConnection sends a fixed JSON notice. Send
 * failures are logged, not thrown.
 */
using Newtonsoft.Json;
using SuperSocket.WebSocket;
using System;

namespace Core
{
    public class Client
    {
        #region Members

        private ILogger _logger;
        private WebSocketSession _WSSession;
        private AbstractWebServerMessage _messageObject;

        #endregion
        #region Constructor
        /// <summary>
        /// The session id and start time arguments are not stored; log lines use the session's own
        /// SessionID instead.
        /// </summary>
        public Client(ILogger logger, WebSocketSession WSSession, string sessionId, DateTime startTime, AbstractWebServerMessage messageObject)
        {
            _logger = logger;
            _WSSession = WSSession;
            _messageObject = messageObject;
        }

        #endregion
        public void ActionCompleted(object source, MessageEventArgs args)
        {
            _logger.LogInfo(_WSSession.SessionID + ": OnSendActionToWebApp");

            try
            {
                string sendMessageToWebServer = _messageObject.FormatSendMessageToWebServerFromAction(source);
                _WSSession.Send(sendMessageToWebServer);
            }
            catch (Exception e)
            {
                // Catching here keeps a failed send from propagating into the action that raised
                // the event.
                _logger.LogInfo(_WSSession.SessionID + ": Problem Occured on SendMessage" + e.Message);
            }
        }
        public void SuccessfulConnection()
        {
            _logger.LogInfo(_WSSession.SessionID + ": OnSendActionToWebApp");

            try
            {
                // Serializes to {"actionType":"successfulWSConnection"}.
                var actionJson = JsonConvert.SerializeObject(new
                {
                    actionType = "successfulWSConnection",
                });
                _WSSession.Send(actionJson);
            }
            catch (Exception e)
            {
                _logger.LogInfo(_WSSession.SessionID + ": Problem Occured on SendMessage" + e.Message);
            }
        }

    }
}
