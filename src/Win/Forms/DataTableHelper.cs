/*
 * Copies grid row collections and selected-row collections into arrays or lists, so that LINQ and
 * index-based code can work on them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ObviRio.Win.Forms
{
    public static class DataTableHelper
    {
        /// <summary>
        /// Each call makes a new snapshot; rows added or removed afterwards do not appear in the
        /// returned array.
        /// </summary>
        public static DataGridViewRow[] ToArray(this DataGridViewRowCollection rowCollection)
        {
            return rowCollection.Cast<DataGridViewRow>().ToArray();
        }
        public static List<DataGridViewRow> ToList(this DataGridViewRowCollection rowCollection)
        {
            return rowCollection.Cast<DataGridViewRow>().ToList();
        }
        public static DataGridViewRow[] ToArray(this DataGridViewSelectedRowCollection rowCollection)
        {
            return rowCollection.Cast<DataGridViewRow>().ToArray();
        }
        public static List<DataGridViewRow> ToList(this DataGridViewSelectedRowCollection rowCollection)
        {
            return rowCollection.Cast<DataGridViewRow>().ToList();
        }
    }
}
