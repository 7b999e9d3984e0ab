using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyveRel.ViewModels
{
    /// <summary>
    /// One row of a readings list: name, value and unit under a group heading.
    /// </summary>
    public class PokazaniyaListViewModel : BaseViewModel
    {
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string ValueED { get; set; }

        public class Grouping<K, T> : ObservableCollection<T>
        {
            public K GroupName { get; private set; }
            public Grouping(K key, IEnumerable<T> items) : base(items) { GroupName = key; }
        }
    }
}
