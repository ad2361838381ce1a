/*
 * Exposes the variables of the "webSocket" section of the default configuration file as
 * properties, and every get or set goes back to the file through the base class. Numeric settings
 * come in pairs that share one key. The Value form parses to int and throws
 * MissingConfigurationVariableException on non-numeric text, while the string form returns the raw
 * text.
 */
namespace Core
{
    public class ConfigurationWebSocket : Configurations
    {
        public int PortValue
        {
            get => GetInt("port");
            set => SetAttribute("port", value.ToString());
        }

        public string Port
        {
            get => GetStr("port");
            set => SetAttribute("port", value);
        }

        public int MaxClientsValue
        {
            get => GetInt("maxClients");
            set => SetAttribute("maxClients", value.ToString());
        }

        public string MaxClients
        {
            get => GetStr("maxClients");
            set => SetAttribute("maxClients", value);
        }

        public int MaxRequestLengthValue
        {
            get => GetInt("maxRequestLength");
            set => SetAttribute("maxRequestLength", value.ToString());
        }

        public string MaxRequestLength
        {
            get => GetStr("maxRequestLength");
            set => SetAttribute("maxRequestLength", value);
        }

        public string LogFile
        {
            get => GetLogFile("logFile");
            set => SetAttribute("logFile", value);
        }

        public ConfigurationWebSocket() :
            base("webSocket", null)
        {
        }

        /// <summary>
        /// Uses the string forms, so it still works when a value is not numeric; each property
        /// reloads the file.
        /// </summary>
        public string ServerConfigurationSerialized()
        {
            return "Port: " + Port + ", MaxClients: " + MaxClients + ", MaxRequestLength: " + MaxRequestLength +
                   ", LogsFolder: " + LogsFolder;
        }
    }
}
