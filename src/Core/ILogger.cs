/*
 * Contract for loggers: error and info messages, plus enable and disable switches.
 */
using System;
namespace Core
{
    public interface ILogger
    {
        void LogError(String message);
        void LogInfo(String message);
        void Enable(object Lock);
        void Disable();
    }
}
