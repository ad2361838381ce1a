/*
 * Exception for a missing setting; the named form fills the localized missing_config_argument
 * template with that name.
 */
using System;

namespace Core
{
    [Serializable]
    public class MissingConfigurationVariableException : Exception
    {
        public MissingConfigurationVariableException()
        {
        }

        public MissingConfigurationVariableException(string name) : base(string.Format(Dictionary.Get("missing_config_argument"), name))
        {
        }
    }
}
