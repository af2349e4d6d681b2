/*
 * Reads and writes appSettings entries of a .NET config file, loading the whole XML document on
 * each call. Both calls go through FindSetting, which returns the first add element whose key
 * matches exactly. WriteSetting appends a new add element when none matches and then saves the
 * whole file back.
 */
using System.Xml;

namespace Zenlefen.Utilities
{
    public static class ZenlefenConfigSettings
    {
        public static string ReadSetting(string configFile, string key)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);
            XmlElement setting = FindSetting(doc, key);
            // A missing key gives null, while a matching entry with no value attribute gives an
            // empty string.
            return setting == null ? null : setting.GetAttribute("value");
        }

        public static void WriteSetting(string configFile, string key, string value)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(configFile);
            XmlElement setting = FindSetting(doc, key);
            if (setting == null)
            {
                setting = doc.CreateElement("add");
                setting.SetAttribute("key", key);
                // The file must already hold /configuration/appSettings, or SelectSingleNode
                // returns null here.
                doc.SelectSingleNode("/configuration/appSettings").AppendChild(setting);
            }
            setting.SetAttribute("value", value);
            doc.Save(configFile);
        }

        private static XmlElement FindSetting(XmlDocument doc, string key)
        {
            foreach (XmlElement setting in doc.SelectNodes("/configuration/appSettings/add"))
            {
                if (setting.GetAttribute("key") == key) return setting;
            }
            return null;
        }
    }
}
