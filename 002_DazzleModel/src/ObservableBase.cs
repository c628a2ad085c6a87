using System.ComponentModel;
using System.Xml;

namespace Dazzle.Model
{
    /// <summary>
    /// Base of the objects that tell bindings when a property changes and that write their state
    /// into the diagnostics dump.
    /// </summary>
    public abstract class ObservableBase : INotifyPropertyChanged, IDbDump
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Writes an element named after the class under the parent and dumps this object's state
        /// into it.
        /// </summary>
        public virtual void DbDumpChild(XmlElement parent, string options)
        {
            DbDumpSelf(Utils.AppendChild(parent, GetType().Name), options);
        }

        /// <summary>
        /// Writes this object's state into its element; the base has none.
        /// </summary>
        public virtual void DbDumpSelf(XmlElement self, string options)
        {
        }
    }
}
