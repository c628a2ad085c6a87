using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Dazzle.ResourceProvider
{
    /// <summary>
    /// An observable collection that can be filled from a sequence.
    /// </summary>
    public class SmartObservableCollection<T> : ObservableCollection<T>
    {
        public SmartObservableCollection()
        {
        }

        public SmartObservableCollection(IEnumerable<T> items)
            : base(items)
        {
        }
    }
}
