/*
 * Sets up the four-column tasklet list with a column sorter and re-sorts it in a fixed sequence of
 * passes.
 */
using System.Windows.Forms;

namespace AddOnImporter
{
    class TaskletListview
    {
        /// <summary>
        /// The sorter is passed by ref because a new instance replaces the caller's; the list
        /// starts ordered ascending on column 1, the description column.
        /// </summary>
        public static void InitializeList(ref ListView taskletListView, ref ListViewColumnSorter lvwColumnSorter)
        {
            taskletListView.Columns.Add("Tasklet File", 140);
            taskletListView.Columns.Add("Tasklet Description", 180);
            taskletListView.Columns.Add("Tasklet Name", 95);
            taskletListView.Columns.Add("Has Updates", 50);
            taskletListView.FullRowSelect = true;
            taskletListView.CheckBoxes = false;
            lvwColumnSorter = new ListViewColumnSorter();
            lvwColumnSorter.Order = SortOrder.Ascending;
            lvwColumnSorter.SortColumn = 1;
            taskletListView.ListViewItemSorter = lvwColumnSorter;
        }


        /// <summary>
        /// Sorts by name, then by file, then by description, all ascending; the last pass decides
        /// the order shown, and the sorter ends on column 1 as InitializeList left it.
        /// </summary>
        public static void SortList(ref ListView taskletListView, ref ListViewColumnSorter lvwColumnSorter)
        {
            lvwColumnSorter.SortColumn = 2;
            lvwColumnSorter.Order = SortOrder.Ascending;
            taskletListView.Sort();
            lvwColumnSorter.SortColumn = 0;
            lvwColumnSorter.Order = SortOrder.Ascending;
            taskletListView.Sort();
            lvwColumnSorter.SortColumn = 1;
            lvwColumnSorter.Order = SortOrder.Ascending;
            taskletListView.Sort();
        }
    }
}
