using Shared;

namespace Dazzle.Model
{
    /// <summary>
    /// File extension in a FileType.
    /// </summary>
    public class FileExtension
    {
        /// <summary>
        /// Constructs a FileExtension from either a '.EXT' or 'EXT' string.
        /// </summary>
        /// <param name="name"></param>
        public FileExtension(string name)
        {
            // ensure the file extension name starts with a '.'
            if (!string.IsNullOrEmpty(name) && name[0] != '.')
            {
                // For example, "doc" becomes ".doc". Null or empty names are stored unchanged.
                name = "." + name;
            }
            Name = name;
        }

        /// <summary>
        /// The file extension name eg. .DOC
        /// </summary>
        public string Name { get; private set; }

        public override int GetHashCode()
        {
            // If Name is null, this throws.
            return Name.GetPersistentHashCode();
        }



        // EXTENSION EQUALS

        public override bool Equals(object obj)
        {
            return Equals(obj as FileExtension);
        }

        public bool Equals(FileExtension e)
        {
            // The comparison is ordinal and case-sensitive, so ".DOC" and ".doc" are not equal. A
            // null Name on this instance throws.
            return e != null && Name.Equals(e.Name);
        }
    }
}
