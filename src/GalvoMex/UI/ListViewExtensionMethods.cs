using System.Windows.Forms;

namespace GalvoMex.UI
{
    /// <summary>
    /// Extension methods for Windows Forms list views.
    /// </summary>
    public static class ListViewExtensionMethods
    {
        /// <summary>
        /// Adds an item with the given text and sub item texts (one per column after the first) and returns it.
        /// </summary>
        public static ListViewItem AddWithTextAndSubItems(this ListView.ListViewItemCollection items, string text, params string[] subItems)
        {
            var item = new ListViewItem(text);
            if (subItems != null)
            {
                foreach (var subItem in subItems)
                    item.SubItems.Add(subItem ?? string.Empty);
            }

            return items.Add(item);
        }
    }
}
