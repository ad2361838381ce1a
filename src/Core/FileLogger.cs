/*
 * Appends timestamped lines to a text file, opening and closing the file for each entry under a
 * lock object supplied by the caller.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Core
{
    public class FileLogger : ILogger
    {
        private string _path;
        /// <summary>
        /// False until Enable is called, so a new logger writes nothing and needs no lock.
        /// </summary>
        private bool _on;
        private object FileLoggerlock;


        public FileLogger(string path)
        {
            _path = path;
        }

        public void Disable()
        {
            _on = false;
        }

        /// <summary>
        /// Loggers given the same lock object never write at the same time.
        /// </summary>
        public void Enable(object fileLogerLock)
        {
           FileLoggerlock = fileLogerLock;
           _on = true;
        }

        public void LogError(string message)
        {
            Log(message, "Error");
        }

        public void LogInfo(string message)
        {
            Log(message, "Info");
        }

        private void Log(string message, string messageType)
        {
            if (!_on)
            {
                return;
            }
            lock (FileLoggerlock)
            {
                using (var writer = new StreamWriter(_path, true))
                {
                    writer.WriteLine("Thread ID: " + Task.CurrentId + " " + messageType + " " + DateTime.Now.ToString() + ":" + message);
                }
            }
        }
    }
}
