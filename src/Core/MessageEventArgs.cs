/*
 * Event data carrying one text message for display handlers.
 */
using System;

namespace Core
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
