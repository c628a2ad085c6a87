/*
 * Keeps one Settings element of an XML config file in memory. The constructor loads the file, or
 * starts an empty DesktopViewer document, and finds or adds the Settings element whose Id matches.
 * SetSetting edits that element only when the store is writable. Commit writes the whole document
 * back to the path, but only after a change. Reads see edits that have not been saved yet.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Obrotro.Settings.Library
{
    /// <summary>
    /// Settings kept in the XML config file an administrator names instead of the registry:
    /// &lt;DesktopViewer&gt;&lt;Settings [Id="uniqueId"]&gt;&lt;Setting Name="..." Value="..." /&gt;.
    /// Settings without Id are the global ones.
    /// </summary>
    internal class ConfigFileDataStore : DataStore
    {
        private readonly string path;
        private readonly bool writable;
        private readonly XDocument document;
        private readonly XElement settings;
        private bool changed;

        public ConfigFileDataStore(string uniqueId, string path, bool writable)
        {
            this.path = path;
            this.writable = writable;
            document = File.Exists(path) ? XDocument.Load(path) : new XDocument(new XElement("DesktopViewer"));
            // A null uniqueId matches a Settings element that has no Id attribute, because casting
            // a missing attribute to string gives null.
            settings = document.Root.Elements("Settings").FirstOrDefault(e => (string)e.Attribute("Id") == uniqueId);
            if (settings == null)
            {
                // The added element reaches the file only after a SetSetting followed by Commit.
                settings = new XElement("Settings", uniqueId == null ? null : new XAttribute("Id", uniqueId));
                document.Root.Add(settings);
            }
        }

        public override object GetSetting(string name)
        {
            // Returns null when there is no Setting of that name or it has no Value.
            return (string)Find(name)?.Attribute("Value");
        }

        public override void SetSetting(string name, object value)
        {
            if (!writable)
            {
                return;
            }

            XElement setting = Find(name);
            if (setting == null)
            {
                setting = new XElement("Setting", new XAttribute("Name", name));
                settings.Add(setting);
            }

            // Any existing Value is replaced. The changed flag lets Commit know there is something
            // to save.
            setting.SetAttributeValue("Value", ToText(value));
            changed = true;
        }

        public override void Commit()
        {
            if (writable && changed)
            {
                document.Save(path);
                changed = false;
            }
        }

        private XElement Find(string name)
        {
            // Names are compared case-sensitively, and when names repeat the first matching
            // Setting wins.
            return settings.Elements("Setting").FirstOrDefault(e => (string)e.Attribute("Name") == name);
        }
    }
}
