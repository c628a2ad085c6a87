using Shared;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Dazzle.Model
{
    /// <summary>
    /// Represents a set of different types of resources.
    /// </summary>
    public class ClientTypes : List<string>
    {
        /// <summary>
        /// eg. - MSI
        /// </summary>
        public const string Ica = "ica30";
        /// <summary>
        /// eg. - RDP
        /// </summary>
        public const string Rdp = "rdp";
        /// <summary>
        /// eg. - 'RADE'
        /// </summary>
        public const string Rade = "rade";
        /// <summary>
        /// eg. - GoToMeeting
        /// </summary>
        public const string GotoMeeting = "g2m";
        /// <summary>
        /// Content App
        /// </summary>
        public const string Content = "content";

        /// <summary>
        /// eg. - 'RadeOffline'
        /// </summary>
        public const string RadeOffline = "radeOffline";
        /// <summary>
        /// eg. - 'RadeOnline'
        /// </summary>
        public const string RadeOnline = "radeOnline";
        //Mobile Client Types
        /// <summary>
        /// Android Client type
        /// </summary>
        public const string Android = "application/android";
        /// <summary>
        /// iOS Client type
        /// </summary>
        public const string iOS = "application/ios";
        /// <summary>
        /// Constructor that accepts IEnumerable <string> types
        /// </summary>
        /// <param name="types"></param>
        public ClientTypes(IEnumerable<string> types)
        {
            // A null sequence yields an empty list rather than throwing. Items are added through
            // base.Add, so duplicates in the input are kept here, unlike with Add.
            if (types != null)
            {
                foreach (var item in types)
                {
                    base.Add(item);
                }
            }
        }

        /// <summary>
        ///  Constructor that accepts string type
        /// </summary>
        /// <param name="type"></param>
        public ClientTypes(string type)
        {
            // This bypasses the duplicate check, and a null type is stored as given.
            base.Add(type);
        }

        /// <summary>
        /// Default constructor
        /// </summary>
        public ClientTypes()
        { }

        /// <summary>
        /// Add string to List
        /// </summary>
        /// <param name="type"></param>
        new public void Add(string type)
        {
            // Add keeps the set free of duplicates. Because it hides List.Add rather than
            // overriding it, a caller holding the object as List<string> or IList<string> still
            // gets the plain Add and can insert duplicates.
            if (!Contains(type))
            {
                base.Add(type);
            }
        }
        /// <summary>
        /// Returns comma seperated string of installer client types
        /// </summary>
        /// <param name="supportsOffline"></param>
        /// <returns></returns>
        public string ToExtensionClientTypes(bool supportsOffline)
        {
            return ListToCommaSeperatedString(ToInstallerClientTypes(supportsOffline));
        }

        /// <summary>
        /// Gets the Installer client types
        /// </summary>
        /// <param name="supportOffline"></param>
        /// <returns></returns>
        public IList<string> ToInstallerClientTypes(bool supportOffline)
        {
            // The work is done on a copy, so the stored "rade" entry is left unchanged for later
            // calls.
            List<string> installerClientTypes = new List<string>(this);
            for (int i = 0; i < installerClientTypes.Count; ++i)
            {
                if (installerClientTypes[i] == ClientTypes.Rade)
                {
                    // For example, ["ica30","rade"] with supportOffline true becomes
                    // ["ica30","radeOffline"].
                    installerClientTypes[i] = supportOffline ? RadeOffline : RadeOnline;
                }
            }
            return installerClientTypes;
        }

        /// <summary>
        /// Parses the client type from a string and adds it to ClientTypes
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ClientTypes Parse(string s)
        {
            // Split the given string using ',' token and add it to ClientTypes
            ClientTypes clientTypes = new ClientTypes();
            // A null string throws here. Entries are added untrimmed, so " rdp" and "rdp" are kept
            // as two distinct types, while blank or whitespace-only pieces are dropped.
            foreach (var str in s.Split(new[] { ',' }))
            {
                if (!string.IsNullOrEmpty(str.Trim()))
                {
                    clientTypes.Add(str);
                }
            }
            return clientTypes;
        }

        /// <exclude />
        private static string ListToCommaSeperatedString(IList<string> str)
        {
            // Creates a comma seperated string of all the values in ClientTypes
            StringBuilder stringBuilder = new StringBuilder();
            // For example, ["ica30","rdp"] gives "ica30,rdp", and an empty list gives "".
            for (int i = 0; i < str.Count; ++i)
            {
                if (i != 0)
                {
                    stringBuilder.Append(',');
                }
                stringBuilder.Append(str[i]);
            }
            return stringBuilder.ToString();
        }

        public override string ToString()
        {
            // Returns a Comma seperated string of Type elements in ClientTypes
            return ListToCommaSeperatedString(this);
        }

        public override bool Equals(object obj)
        {
            // Returns true obj belongs to type ClientTypes and is Equals
            return Equals(obj as ClientTypes);
        }

        /// <exclude />
        public bool Equals(ClientTypes other)
        {
            // Return false if Other is null
            if (other == null)
            {
                return false;
            }

            // Return false if Total count does not match
            if (Count != other.Count)
            {
                return false;
            }

            // The comparison is by position, so ["rdp","ica30"] is not equal to ["ica30","rdp"].
            IList<string> otherList = other;
            // Check if all the Types match
            for (int i = 0; i < Count; ++i)
            {
                if (this[i] != otherList[i])
                {
                    return false;
                }
            }

            // Return true if every field matches

            return true;
        }

        public override int GetHashCode()
        {
            // Returns the computed hashcode 
            int hash = 0;
            foreach (string clientType in this)
            {
                // OR-combining the hashes ignores order, which is consistent with the
                // order-sensitive Equals because equal lists still give equal hashes. A null
                // element throws here.
                hash |= clientType.GetPersistentHashCode();
            }
            return hash;
        }
    }
}
