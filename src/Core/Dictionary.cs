/*
 * Looks up localized text by key from var elements under a greek root. It searches the
 * application's dictionary file first, then the Core one beside the assembly.
 */
using System.Linq;
using System.Xml.Linq;

namespace Core
{
    public static class Dictionary
    {
        private static string _dictionaryXML = ConfigurationConstants.AssemblyDirectory() + "\\Dictionary\\Dictionary.config";
        private static string _coreDictionaryXML = ConfigurationConstants.AssemblyDirectory() + "\\Core\\Dictionary\\Dictionary.config";

        public static string Get(string key)
        {
            var res = findInDictionary(key, _dictionaryXML);
            if (res =="")
            {
                res = findInDictionary(key, _coreDictionaryXML);
            }
            return res;
        }


        /// <summary>
        /// Any failure is caught and yields an empty string, whether it is a missing file, key or
        /// value attribute or a duplicate key. Callers that format the result then get empty text
        /// instead of an exception.
        /// </summary>
        private static string findInDictionary(string key, string xml)
        {
            var res = "";
            try
            {
                res = XDocument.Load(xml)
                   .Element("greek")
                   .Elements("var").SingleOrDefault(x => (string)x.Attribute("key") == key)
                   .Attribute("value").Value;
                if (res == null)
                {
                    res = "";
                }
            }
            catch (System.Exception)
            {
                res = "";
            }
            return res;
        }
    }
}
