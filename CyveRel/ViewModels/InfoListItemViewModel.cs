using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CyveRel.ViewModels
{
    /// <summary>
    /// One row of the information lists: a name and its value under a group heading.
    /// </summary>
    public class InfoListItemViewModel : BaseViewModel
    {
        public string GroupName { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }

        public class Grouping<K, T> : ObservableCollection<T>
        {
            public K GroupName { get; private set; }
            public Grouping(K key, IEnumerable<T> items) : base(items) { GroupName = key; }
        }
    }
}
