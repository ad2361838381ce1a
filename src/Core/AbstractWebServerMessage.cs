/*
 * Converts incoming web-socket text into a PegasusAction, and a finished action back into outgoing
 * text.
 */
namespace Core
{
    public abstract class AbstractWebServerMessage
    {
        #region Methods

        public abstract PegasusAction RetreiveActionFromMessage(string Message, string WebServerMessageOrigin);

        public abstract string FormatSendMessageToWebServerFromAction(object source);
        
        #endregion
    }

}
