/*
 * Exception type with an optional message, raised for configuration file problems.
 */
using System;

namespace Core
{
    public class ConfigurationFileException: Exception
    {
        public ConfigurationFileException()
        {
        }

        public ConfigurationFileException(string name) : base(name)
        {
        }
    }
}
