/*
 * Brings the existing configuration file up to date with the template by adding whatever the
 * template has and the file lacks, without changing values already present. It first checks that
 * both files load and that the template has the root, the webSocket and fiscalDevice sections and
 * a global logsFolder var. Then it adds missing sections whole, adds missing vars to each section
 * by key and adds logsFolder. When anything changed, it copies the old file to a timestamped
 * backup, and finally it saves.
 */
using Core;
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace DallaDex
{
    public static class DorleZo100Configurations
    {
        public static void CreateMissingFields()
        {
            var initialConfXML = XDocument.Load(ConfigurationConstants.ConfFileInit);  
            var existentConfXML = XDocument.Load(ConfigurationConstants.ConfFile);

            var changesMade = false;

            if (existentConfXML.Element("pegasusSettings") == null ||
                initialConfXML.Element("pegasusSettings") == null
                || initialConfXML.Element("pegasusSettings").Element("webSocket") == null
                || initialConfXML.Element("pegasusSettings").Element("fiscalDevice") == null
                || initialConfXML.Element("pegasusSettings").Elements("var").SingleOrDefault(x => (string)x.Attribute("key") == "logsFolder") == null)
            {
                // A template without these parts cannot fill the gaps, so nothing is written.
                throw new Exception();
            }
            if (existentConfXML.Element("pegasusSettings").Element("webSocket") == null)
            {
                // Add copies an element that already has a parent, so the template document stays
                // intact.
                existentConfXML.Element("pegasusSettings").Add(initialConfXML.Element("pegasusSettings").Element("webSocket"));
                changesMade = true;
            }

            if (existentConfXML.Element("pegasusSettings").Element("fiscalDevice") == null)
            {
                existentConfXML.Element("pegasusSettings").Add(initialConfXML.Element("pegasusSettings").Element("fiscalDevice"));
                changesMade = true;
            }

            var element = initialConfXML.Element("pegasusSettings").Element("webSocket");
            if (element.HasElements)
            {
                // Vars are matched by key only; a section added whole just above already has every
                // template var, so nothing is added twice.
                foreach (var item in element.Elements("var"))
                {
                    if (existentConfXML.Element("pegasusSettings").Element("webSocket")
                            .Elements("var")
                            .SingleOrDefault(x => (string)x.Attribute("key") == item.Attribute("key").Value) == null)
                    {
                        existentConfXML.Element("pegasusSettings").Element("webSocket").Add(item);
                        changesMade = true;
                    }
                }
            }
            element = initialConfXML.Element("pegasusSettings").Element("fiscalDevice");
            if (element.HasElements)
            {
                foreach (var item in element.Elements("var"))
                {
                    if (existentConfXML.Element("pegasusSettings").Element("fiscalDevice")
                            .Elements("var")
                            .SingleOrDefault(x => (string)x.Attribute("key") == item.Attribute("key").Value) == null)
                    {
                        existentConfXML.Element("pegasusSettings").Element("fiscalDevice").Add(item);
                        changesMade = true;
                    }
                }
            }

            // logsFolder is a global var directly under the root, outside both sections.
            if (existentConfXML.Element("pegasusSettings")
                    .Elements("var")
                    .SingleOrDefault(x => (string)x.Attribute("key") == "logsFolder") == null)
            {
                existentConfXML.Element("pegasusSettings")
                    .Add(initialConfXML.Element("pegasusSettings")
                        .Elements("var")
                        .SingleOrDefault(x => (string)x.Attribute("key") == "logsFolder"));
                changesMade = true;
            }

            if (changesMade)
            {
                var now = DateTime.Now;
                // Inserts the date as year, month and day, then the unpadded hour, minutes and
                // seconds, before every ".config" in the path. The copy is taken from disk before
                // the save below, so it holds the old contents.
                var destFileName = ConfigurationConstants.ConfFile.Replace(".config",
                        now.ToString("_yyyyMMdd_Hmmss") + ".config");
                File.Copy(ConfigurationConstants.ConfFile, destFileName);
            }
            // Saves even when nothing changed.
            existentConfXML.Save(ConfigurationConstants.ConfFile);
        }
    }
}
