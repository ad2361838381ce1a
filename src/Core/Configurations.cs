/*
 * Reads and writes settings stored as var elements with key and value attributes in an XML file
 * under a pegasusSettings root, either directly under the root or inside a named section. The
 * constructor checks once that the file and section exist, creating the file from the template
 * when needed. Every later getter or setter loads the file from disk again, and each setter saves
 * the whole document, so edits made elsewhere are seen on the next access.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Core
{
    public class Configurations
    {
        /// <summary>
        /// Section element name that every non-global lookup searches under; set once in the
        /// constructor.
        /// </summary>
        protected readonly string SettingsTag;
        private readonly string _configurationFile;

        public string LogsFolder { get => GetGlobalStr("logsFolder"); set => SetGlobalAttribute("logsFolder", value); }

        public Configurations(string settingsTag, string configurationFile)
        {
            // A null path falls back to the default file, but an empty string does not and fails
            // the check below.
            _configurationFile = configurationFile ?? ConfigurationConstants.ConfFile;
            SettingsTag = settingsTag;
            if (string.IsNullOrEmpty(settingsTag))
            {
                throw new MissingConfigurationVariableException(settingsTag);
            }

            // Because && binds tighter than ||, this throws when the path is empty or when neither
            // the file nor the template exists; a missing file with a present template passes and
            // is copied next.
            if (string.IsNullOrEmpty(_configurationFile) || !File.Exists(_configurationFile) && !File.Exists(ConfigurationConstants.ConfFileInit))
            {
                throw new ConfigurationFileException(string.Format(Dictionary.Get("missing_file"), _configurationFile));
            }

            try
            {
                if (!File.Exists(_configurationFile))
                {
                    // Creates the working file from the template, so a first run starts with the
                    // template's sections and values.
                    File.Copy(ConfigurationConstants.ConfFileInit, _configurationFile, true);
                }

                // Only the root and this section are checked here; individual vars are checked
                // only when they are accessed.
                var xmlDoc = XDocument.Load(_configurationFile);
                if (xmlDoc.Element("pegasusSettings") == null)
                {
                    throw new MissingConfigurationVariableException("pegasusSettings");
                }

                if (xmlDoc.Element("pegasusSettings").Element(settingsTag) == null)
                {
                    throw new MissingConfigurationVariableException(settingsTag);
                }
            }
            catch (MissingConfigurationVariableException e)
            {
                throw e;
            }
            catch (XmlException e)
            {
                // Malformed XML becomes a ConfigurationFileException whose localized message is
                // followed by the parser's own text.
                throw new ConfigurationFileException(string.Format(Dictionary.Get("xml_wrong_format"), _configurationFile) + " " + e.Message);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Updates an existing var in the section. An absent key causes a null reference on
        /// SetAttributeValue, which is reported as MissingConfigurationVariableException naming the
        /// key, so setters never create vars. Two vars with the same key make SingleOrDefault throw
        /// InvalidOperationException, which passes through.
        /// </summary>
        protected void SetAttribute(string key, string value)
        {
            var xmlDoc = XDocument.Load(_configurationFile);
            try
            {
                xmlDoc.Element("pegasusSettings")
                    .Elements(SettingsTag)
                    .Elements("var").SingleOrDefault(x => (string)x.Attribute("key") == key)
                    .SetAttributeValue("value", value);
                xmlDoc.Save(_configurationFile);
            }
            catch (NullReferenceException)
            {
                throw new MissingConfigurationVariableException(key);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Same update, for vars directly under the root instead of inside the section.
        /// </summary>
        protected void SetGlobalAttribute(string key, string value)
        {
            var xmlDoc = XDocument.Load(_configurationFile);
            try
            {
                xmlDoc.Element("pegasusSettings")
                    .Elements("var").SingleOrDefault(x => (string)x.Attribute("key") == key)
                    .SetAttributeValue("value", value);
                xmlDoc.Save(_configurationFile);
            }
            catch (NullReferenceException)
            {
                throw new MissingConfigurationVariableException();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A missing root, var or value attribute raises MissingConfigurationVariableException
        /// without the key.
        /// </summary>
        protected string GetGlobalStr(string key)
        {
            var xmlDoc = XDocument.Load(_configurationFile);
            try
            {
                var result = xmlDoc.Element("pegasusSettings")
                    .Elements("var")
                    .SingleOrDefault(x => (string)x.Attribute("key") == key)
                    .Attribute("value").Value;
                if (result == null)
                {
                    throw new MissingConfigurationVariableException(key);
                }

                return result;
            }
            catch (NullReferenceException)
            {
                throw new MissingConfigurationVariableException();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Searches every element named by SettingsTag under the root, so vars in repeated sections
        /// are matched as one list.
        /// </summary>
        protected string GetStr(string key)
        {
            var xmlDoc = XDocument.Load(_configurationFile);
            try
            {
                var result = xmlDoc.Element("pegasusSettings")
                    .Elements(SettingsTag)
                    .Elements("var")
                    .SingleOrDefault(x => (string)x.Attribute("key") == key)
                    .Attribute("value").Value;
                if (result == null)
                {
                    throw new MissingConfigurationVariableException(key);
                }

                return result;
            }
            catch (NullReferenceException)
            {
                throw new MissingConfigurationVariableException();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the placeholder XXXX with the unpadded current month, an underscore and the
        /// year. In March, "app_XXXX.log" becomes "app_3_" followed by the year and ".log", so the
        /// name changes each month.
        /// </summary>
        protected string GetLogFile(string key)
        {
            var file = GetStr(key);
            var now = DateTime.Now;
            var fileDate = now.Month + "_" + now.Year;
            return file.Replace("XXXX", fileDate);
        }

        /// <summary>
        /// Text such as "80a" or a value beyond int range fails TryParse and raises
        /// MissingConfigurationVariableException naming the key, the same exception a missing var
        /// gives.
        /// </summary>
        protected int GetInt(string key)
        {
            var xmlDoc = XDocument.Load(_configurationFile);
            try
            {
                if (!int.TryParse(xmlDoc.Element("pegasusSettings")
                    .Elements(SettingsTag)
                    .Elements("var")
                    .SingleOrDefault(x => (string)x.Attribute("key") == key)
                    .Attribute("value").Value, out var result))
                {
                    throw new MissingConfigurationVariableException(key);
                }

                return result;
            }
            catch (NullReferenceException)
            {
                throw new MissingConfigurationVariableException();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Accepts only 0 to 255; "300" or "-1" fails TryParse and raises
        /// MissingConfigurationVariableException with the key.
        /// </summary>
        protected byte GetByte(string key)
        {
            var xmlDoc = XDocument.Load(_configurationFile);
            try
            {
                if (!byte.TryParse(xmlDoc.Element("pegasusSettings")
                    .Elements(SettingsTag)
                    .Elements("var")
                    .SingleOrDefault(x => (string)x.Attribute("key") == key)
                    .Attribute("value").Value, out var result))
                {
                    throw new MissingConfigurationVariableException(key);
                }

                return result;
            }
            catch (NullReferenceException)
            {
                throw new MissingConfigurationVariableException();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
