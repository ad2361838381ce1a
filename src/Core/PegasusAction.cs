/*
 * Base for device actions. Subclasses implement Execute, and _logger, which EnableLogs and
 * DisableLogs call, is not set here. Type names the action in status messages.
 * OnSendActionToWebApp raises ActionCompleted with the action as source and null arguments, and
 * does nothing without subscribers.
 */
using System;

namespace Core
{
    public abstract class PegasusAction
    {
        public delegate void ActionCompletedEventHandler(Object source, MessageEventArgs args);
        protected ILogger _logger;
        protected String _logfile;

        public String Type { get; set; }
        public abstract void Execute();


        public void EnableLogs(Object FileLoggerlock)
        {
            _logger.Enable(FileLoggerlock);
        }
        public void DisableLogs()
        {
            _logger.Disable();
        }

        public PegasusAction(String type)
        {
            Type = type;
        }

        protected virtual void OnSendActionToWebApp()
        {
            if (ActionCompleted != null)
                ActionCompleted(this, null);
        }

        public event ActionCompletedEventHandler ActionCompleted;

    }
}
