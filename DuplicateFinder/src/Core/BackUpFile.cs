/*
 * Carries one row of the restore list and the order in which such rows can be sorted.
 * btnRestore_Click fills a BackUpFile from either a backup zip entry or a moved file and binds it
 * to the list view. Ticking a row sets Checked, which raises PropertyChanged so the bound check
 * box follows, and btnRestoreDone_Click restores only the checked rows. BackUpListComparer orders
 * the rows by one column in one direction.
 */
using System.Collections;
using System.ComponentModel;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// One file that a history record can restore: a backup zip entry or a moved file.
    /// </summary>
    public class BackUpFile : INotifyPropertyChanged
    {
        private bool isChecked;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        /// <summary>
        /// For a zip entry this is the entry name, which is the key into both the backup log and
        /// the archive; for a moved file it is the file name in the move folder.
        /// </summary>
        public string UniqueName { get; set; }
        public string FilePath { get; set; }
        /// <summary>
        /// Set only for moved files: the folder the file goes back to when that folder exists.
        /// </summary>
        public string Dest { get; set; }
        /// <summary>
        /// Size is display text, while Length holds the byte count used for sorting and for
        /// lowering the FreeSpace counter after a restore.
        /// </summary>
        public string Size { get; set; }
        public long Length { get; set; }
        public string Type { get; set; }

        /// <summary>
        /// PropertyChanged is raised on every set, even when the value is unchanged, so a bound
        /// check box stays in step when code changes the flag.
        /// </summary>
        public bool Checked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Checked"));
            }
        }
    }

    /// <summary>
    /// Sorts the restore list by the Name, Size or Type column.
    /// </summary>
    public class BackUpListComparer : IComparer
    {
        private readonly string column;
        private readonly ListSortDirection direction;

        public BackUpListComparer(string column, ListSortDirection direction)
        {
            this.column = column;
            this.direction = direction;
        }

        public int Compare(object x, object y)
        {
            BackUpFile a = (BackUpFile)x;
            BackUpFile b = (BackUpFile)y;
            // "Size" compares byte lengths, "Type" compares the extension text, and any other
            // column name falls back to Name. The text comparison is culture-aware and sorts null
            // before any string.
            int result = column == "Size" ? a.Length.CompareTo(b.Length) : string.Compare(column == "Type" ? a.Type : a.Name, column == "Type" ? b.Type : b.Name);
            // Descending just negates the ascending result: 3 KB against 5 KB gives a negative
            // result ascending and a positive one descending.
            return direction == ListSortDirection.Ascending ? result : -result;
        }
    }
}
