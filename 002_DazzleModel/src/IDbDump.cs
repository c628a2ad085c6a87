using System.Xml;

namespace Dazzle.Model
{
    /// <summary>
    /// An object that writes its state into an XML diagnostics dump: itself into its own element,
    /// its children under the parent element.
    /// </summary>
    public interface IDbDump
    {
        void DbDumpSelf(XmlElement self, string options);

        void DbDumpChild(XmlElement parent, string options);
    }
}
