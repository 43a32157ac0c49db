// Stand-in for UIWidgets, not the library: a list view whose items can be picked.
namespace UIWidgets
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;

    public class ListViewItem : MonoBehaviour
    {
    }

    public class ListViewIcons : MonoBehaviour
    {
        public List<ListViewItem> Items = new List<ListViewItem>();

        public UnityEvent<int, ListViewItem> OnSelect = new UnityEvent<int, ListViewItem>();

        private int selectedIndex = -1;

        public int SelectedIndex
        {
            get { return this.selectedIndex; }
            set { this.Select(value); }
        }

        /// <summary>
        /// Picks the item at the index and raises OnSelect with the index and the item.
        /// </summary>
        public void Select(int index)
        {
            this.selectedIndex = index;
            this.OnSelect.Invoke(index, index >= 0 && index < this.Items.Count ? this.Items[index] : null);
        }
    }
}
