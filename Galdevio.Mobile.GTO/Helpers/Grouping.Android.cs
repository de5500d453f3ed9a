/*
 * An observable collection standing for one group in a grouped list, with its key, a labelled
 * count, an identifier and an expand/collapse glyph. Setting IsExpanded swaps GroupImage between
 * two icon-font glyphs.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Galdevio.Mobile.GTO.Helpers
{
    public class Grouping<K, T> : ObservableCollection<T>
    {
        public string GroupImage { get; private set; } = "\uF078";

        public K Key { get; private set; }

        public string KeyWithCount { get; private set; }

        private bool _isExpanded = false;

        public bool IsExpanded
        {
            get { return _isExpanded; }
            set {
                _isExpanded = value;
                GroupImage = _isExpanded ? "\uF077" : "\uF078";
            }

        }

        /// <summary>
        /// Re-evaluated on every read.
        /// </summary>
        public bool IsCameraVisible { get { return GTO.IsConnected(); } }
        public string GroupIdentifier { get; set; }

        public Grouping(K key, IEnumerable<T> items, int itemCount, string groupIdentifier = "")
        {
            Key = key;
            // itemCount is passed in, not counted from items: key "Depot" with 3 gives "Depot ( 3
            // )".
            KeyWithCount = $"{key} ( {itemCount} )";
            GroupIdentifier = groupIdentifier;

            if (items != null)
            {
                foreach (var item in items)
                    Items.Add(item);
            }
        }
    }
}
