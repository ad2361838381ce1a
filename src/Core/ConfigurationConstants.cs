/*
 * Locates the configuration files by turning the executing assembly's code base URI into a local
 * directory path, unescaping characters such as %20, and appending the two config file names.
 */
using System;
using System.IO;
using System.Reflection;

namespace Core
{
    public static class ConfigurationConstants
    {
        public static String AssemblyDirectory()
        {
            var codeBase = Assembly.GetExecutingAssembly().CodeBase;
            var uri = new UriBuilder(codeBase);
            var path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path);
        }
        public static readonly string ConfFile = AssemblyDirectory() + @".\" + @"Pegasus.config";
        public static readonly string ConfFileInit = AssemblyDirectory() + @".\" + @"PegasusInit.config";
    }
}
