/*
 * Exception with an optional message, raised when socket server setup fails.
 */
using System;

namespace Core
{
    public class WSocketException : Exception
    {
        public WSocketException()
        {
        }

        public WSocketException(string name) : base(name)
        {
        }
    }
}
