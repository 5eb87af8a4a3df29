/*
 * Lists backup files in lvBackupFiles and lets the user drag column widths within limits, sort by
 * clicking headers, and check every item at once. Resize drags arrive through a Thumb.DragDelta
 * handler and are clamped per column. A header click swaps the sort-arrow adorner and installs a
 * BackUpListComparer as the view's custom sort. listViewSortCol and listViewSortAdorner remember
 * the current column and direction between clicks.
 */
using DuplicateFinder.Core;
using DuplicateFinder.Extension;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;

namespace DuplicateFinder.UserControls
{
    public partial class RestoreView : UserControl
    {
        public ObservableCollection<BackUpFile> lstBackFileCollection;
        private GridViewColumnHeader listViewSortCol = null;
        private SortAdorner listViewSortAdorner = null;

        public RestoreView()
        {
            InitializeComponent();
            // Passing true also delivers DragDelta events that the header gripper has already
            // handled, which is what lets widths be corrected during a drag.
            lvBackupFiles.AddHandler(Thumb.DragDeltaEvent, new DragDeltaEventHandler(Thumb_DragDelta), true);
        }

        #region Listview Resize Width

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            System.Windows.Controls.Primitives.Thumb orgEvent = e.OriginalSource as System.Windows.Controls.Primitives.Thumb;
            GridViewColumnHeader header = (orgEvent.TemplatedParent as GridViewColumnHeader);
            if (header != null)
            {
                // Takes the header's ToString text after the first colon, skips one more character
                // and trims; for "X: Name" this gives "Name", which picks the width rule.
                var strCol = header.ToString().Substring(header.ToString().IndexOf(':') + 2).Trim();
                switch (strCol)
                {
                    // Fixed-width columns snap back on every drag step; only Name and FilePath can
                    // vary, and only within a range.
                    case "Select":
                        header.Column.Width = 45;
                        break;
                    case "Name":
                        SetResizeWidth(header, 150, 300);
                        break;
                    case "Size":
                        header.Column.Width = 100;
                        break;
                    case "Type":
                        header.Column.Width = 90;
                        break;
                    case "FilePath":
                        SetResizeWidth(header, 265, 1000);
                        break;
                    case "FileDest":
                        header.Column.Width = 4;
                        break;
                }
            }
        }

        /// <summary>
        /// Clamps against the rendered width: with min 150 and max 300, an ActualWidth of 120
        /// becomes 150, 340 becomes 300, and in-range widths are left alone.
        /// </summary>
        public void SetResizeWidth(GridViewColumnHeader header, int MinWidth, int MaxWidth)
        {
            if (header.Column.ActualWidth < MinWidth)
            {
                header.Column.Width = MinWidth;
            }
            if (header.Column.ActualWidth > MaxWidth)
            {
                header.Column.Width = MaxWidth;
            }
        }
        #endregion

        private void lvUsersColumnHeader_Click(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader column = (sender as GridViewColumnHeader);
            string sortBy = column.Tag.ToString();
            // Removes the previous column's arrow and any existing sort descriptions before the
            // new sort is applied.
            if (listViewSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                lvBackupFiles.Items.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Ascending;
            // Clicking the same column while it sorts ascending flips it to descending; any other
            // click, including one on a new column, starts ascending.
            if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                newDir = ListSortDirection.Descending;

            listViewSortCol = column;
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);

            // The cast needs the default view of ItemsSource to be a ListCollectionView; the
            // header's Tag gives the key the comparer sorts by.
            ListCollectionView view = (ListCollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(lvBackupFiles.ItemsSource);
            view.CustomSort = new BackUpListComparer(sortBy, newDir);
            lvBackupFiles.Items.Refresh();
        }

        private void btnSelectAll_Click(object sender, RoutedEventArgs e)
        {
            // Walks the view's items and sets Checked on each underlying BackUpFile.
            foreach (var item in lvBackupFiles.Items)
            {
                BackUpFile _backupFile = (BackUpFile)item;
                _backupFile.Checked = true;
            }
        }
    }
}
