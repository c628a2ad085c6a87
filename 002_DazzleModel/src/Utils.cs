using System.Xml;

namespace Dazzle.Model
{
    public static class Utils
    {
        /// <summary>
        /// Appends a new element of the given name to the parent and returns it.
        /// </summary>
        public static XmlElement AppendChild(XmlElement parent, string name)
        {
            XmlElement child = parent.OwnerDocument.CreateElement(name);
            parent.AppendChild(child);
            return child;
        }
    }
}
