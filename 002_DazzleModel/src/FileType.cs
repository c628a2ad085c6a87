using System.Collections.Generic;
using Shared;

namespace Dazzle.Model
{
    /// <summary>
    /// An association between a file type and application in a remote application.
    /// </summary>
    public class FileType
    {
        /// <summary>
        /// An icon for this file type.
        /// </summary>
        public IIcon Icon;

        /// <summary>
        /// 'Constructor' for a FileType.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="parameters"></param>
        public FileType(string name, string description, string parameters)
        {
            // Extensions always starts as an empty list for callers to fill in, so it is never
            // null.
            Name = name;
            Description = description;
            Parameters = parameters;
            Extensions = new List<FileExtension>();
        }

        /// <summary>
        /// The name of the application or application to open the file type.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// A description of the file type. eg. 'Excel Workbook'
        /// </summary>
        public string Description { get; private set; }

        /// <summary>
        /// A list of file extensions that this file type maps onto.
        /// </summary>
        public IList<FileExtension> Extensions { get; private set; }

        /// <summary>
        /// Unused.
        /// </summary>
        public string Parameters { get; private set; }



        // FILE TYPE EQUALS

        public override bool Equals(object obj)
        {
            return Equals(obj as FileType);
        }

        public bool Equals(FileType other)
        {
            // Equality depends only on Name; description, parameters and extensions are ignored. A
            // null Name on this instance throws even though GetHashCode tolerates it.
            return (other == null) ? false : Name.Equals(other.Name);
        }

        public override int GetHashCode()
        {
            // A null Name hashes to 0, which keeps hashing from throwing.
            return (Name != null) ? Name.GetPersistentHashCode() : 0;
        }
    }
}
