/*
 * Runs duplicate scans from the main window and turns their results into the list view, the
 * statistics panel and a saved transaction record. ButtonScan_Click validates the options, starts
 * a music, iTunes or file scan through _finder, fills lvFiles with a new collection, and then
 * calls calculateStats. That call reaches reCalculateStats, which counts groups, duplicates and
 * wasted bytes and copies the label text into TWriter before it is saved. The remaining handlers
 * manage the include and exclude folder lists, the image preview popup, column width limits, the
 * file-type filter predicate and CSV export. They share state through fields such as FileScanMode,
 * TWriter, WastedSpaceInBytes and _computing.
 */
namespace DuplicateFinder
{
    using DuplicateFinder.Core;
    using DuplicateFinder.Extension;
    using Microsoft.Win32;
    using Microsoft.WindowsAPICodePack.Dialogs;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Recomputes every statistic from the rows currently in lvFiles, ignoring group header
        /// rows. The first row seen for each key starts a group. Every later row with the same key
        /// counts as a duplicate: its size is added to the wasted total and its file type is
        /// tallied. The results go to the labels, to WastedSpaceInBytes and to TWriter, and the
        /// file-type toggle buttons are reset to the "all files" state.
        /// </summary>
        private void reCalculateStats()
        {
            int count = 0;
            // Maps each distinct key to the order in which it was first seen. Only key membership
            // is used below; count holds the number of distinct keys.
            Dictionary<string, int> lstHashCode = new Dictionary<string, int>();            
            // Counts duplicate rows per FileType name, keyed by the enum's ToString text so it can
            // be looked up with FileGroup values below.
            Dictionary<string, int> lstFileType = new Dictionary<string, int>();            
            long WastedMemoryInBytes = 0;
            foreach (DuplicateFilesList list in lvFiles.Items)
            {
                if (!list.IsGroup)
                {
                    // Mode 0 groups by content hash, while the other modes group by the row's Key,
                    // so "same file" means whatever that scan mode matched on.
                    string key = FileScanMode == 0 ? list.HashCode : list.Key;
                    if (!lstHashCode.ContainsKey(key))
                    {
                        // A first occurrence only opens a group and is not counted as wasted
                        // space, since one copy of each file would be kept.
                        count++;
                        lstHashCode.Add(key, count);
                    }
                    else
                    {
                        // Every later copy is treated as reclaimable. For example, three 10 MB
                        // files with one key add 20 MB here and 2 to their type's count.
                        WastedMemoryInBytes += list.SizeLong;                        
                        if (!lstFileType.ContainsKey(list.FileType.ToString()))
                        {
                            lstFileType.Add(list.FileType.ToString(), 1);
                        }
                        else
                        {
                            lstFileType[list.FileType.ToString()]++;
                        }
                    }
                }
            }

            // A type with no duplicates has no dictionary entry, so its label is set to "0" rather
            // than indexing a missing key.
            if (lstFileType.ContainsKey(FileGroup.MUSIC.ToString()))
            {
                txtMusicCount.Text = lstFileType[FileGroup.MUSIC.ToString()].ToString();
            }
            else
            {
                txtMusicCount.Text = "0";
            }
            if (lstFileType.ContainsKey(FileGroup.VIDEO.ToString()))
            {
                txtVideoCount.Text = lstFileType[FileGroup.VIDEO.ToString()].ToString();
            }
            else
            {
                txtVideoCount.Text = "0";
            }
            if (lstFileType.ContainsKey(FileGroup.DOC.ToString()))
            {
                txtDocCount.Text = lstFileType[FileGroup.DOC.ToString()].ToString();
            }
            else
            {
                txtDocCount.Text = "0";
            }
            if (lstFileType.ContainsKey(FileGroup.ARCHIEVE.ToString()))
            {
                txtArcheiveCount.Text = lstFileType[FileGroup.ARCHIEVE.ToString()].ToString();
            }
            else
            {
                txtArcheiveCount.Text = "0";
            }
            if (lstFileType.ContainsKey(FileGroup.IMAGES.ToString()))
            {
                txtImagesCount.Text = lstFileType[FileGroup.IMAGES.ToString()].ToString();
            }
            else
            {
                txtImagesCount.Text = "0";
            }

            // Kept as raw bytes so Quickfix can show an exact byte figure next to the formatted
            // one.
            WastedSpaceInBytes = WastedMemoryInBytes;
            lblWastedMemCount.Text = Misc.GetFormatedSize(Convert.ToDecimal(WastedMemoryInBytes), 3, true);
            if (lvFiles.Items.Count > 0)
            {
                // Subtracts count twice, once for a group header row and once for the first copy
                // in each group. For example, one header and three file rows with one key give 4 -
                // 1 - 1 = 2.
                lblDuplicateCount.Text = (lvFiles.Items.Count - count - count).ToString();
                txtAllFileCount.Text = (lvFiles.Items.Count - count - count).ToString();
            }
            else
            {
                lblDuplicateCount.Text = "0";
                txtAllFileCount.Text = "0";
            }
            lblGroupCount.Text = count.ToString();

            #region save Values to transaction
            // The transaction stores the label strings exactly as displayed, so the history view
            // shows the same formatted values.
            TWriter.TotalDupicateFiles = lblDuplicateCount.Text;
            TWriter.TotalGroups = lblGroupCount.Text;
            TWriter.WastedMemory = lblWastedMemCount.Text;
            TWriter.ZipFiles = txtArcheiveCount.Text;
            TWriter.videoFiles = txtVideoCount.Text;
            TWriter.MusicFiles = txtMusicCount.Text;
            TWriter.DocumentFiles = txtDocCount.Text;
            TWriter.ImageFiles = txtImagesCount.Text;
            #endregion

            // Unchecks every toggle button that shares a parent panel with btnAllFileFilter, then
            // checks that button alone, so the filter buttons show "all" after the list is
            // rebuilt.
            int items = VisualTreeHelper.GetChildrenCount(btnAllFileFilter.Parent);
            for (int i = 0; i < items; i++)
            {
                var toggle = VisualTreeHelper.GetChild(btnAllFileFilter.Parent, i) as ToggleButton;
                if (toggle != null)
                {
                    toggle.IsChecked = false;
                }
            }
            btnAllFileFilter.IsChecked = true;
            TryFindResource("blinkAnimation");
        }

        /// <summary>
        /// Sets the duplicate and group labels from gpNumber. It then calls reCalculateStats, which
        /// writes both labels again from the rows in lvFiles, so the values that remain on screen
        /// come from that pass.
        /// </summary>
        private void calculateStats(int gpNumber)
        {
            if (lvFiles.Items.Count > 0)
            {
                lblDuplicateCount.Text = (lvFiles.Items.Count - gpNumber).ToString();
            }
            else
            {
                lblDuplicateCount.Text = "0";
            }
            lblGroupCount.Text = gpNumber.ToString();
            reCalculateStats();            
        }

        /// <summary>
        /// Shows a preview popup above the hovered row when previews are enabled and the row is an
        /// image file. In every other case the popup is closed.
        /// </summary>
        private void GetImagePopUp(object sender, MouseEventArgs e)
        {
            ListViewItem o = e.Source as ListViewItem;
            DuplicateFilesList list = o.Content as DuplicateFilesList;
            if (!list.IsGroup)
            {
                if (ChkShowImagePriview.IsChecked.Value && (list.FileType == FileGroup.IMAGES))
                {
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri(list.FilePath);
                    // OnLoad reads the whole image into memory when EndInit runs, so the popup
                    // does not keep the file open after loading.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    popUpImage.Source = image;
                    listViewPopup.PlacementTarget = o;
                    listViewPopup.Placement = PlacementMode.Top;
                    listViewPopup.IsOpen = true;
                }
                catch (Exception)
                {
                }
                // The return follows the try/catch, so an image that fails to load leaves the
                // popup as it was, and the close below is not reached.
                return;
                }
            }
            listViewPopup.IsOpen = false;
        }

        private void RemoveImagePopUp(object sender, MouseEventArgs e)
        {
            listViewPopup.IsOpen = false;
        }

        /// <summary>
        /// Runs while a column header's resize thumb is dragged. Fixed-width columns are snapped
        /// back to their width on every drag step, so they cannot be resized, while the other
        /// columns are held inside a minimum and maximum width.
        /// </summary>
        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            GridViewColumnHeader originalSource = (e.OriginalSource as Thumb).TemplatedParent as GridViewColumnHeader;
            if (originalSource != null)
            {
                // A header's ToString yields its type name, then ": ", then its content. Skipping
                // past the colon and the following space leaves the caption, for example "Size".
                string caption = originalSource.ToString().Substring(originalSource.ToString().IndexOf(':') + 2).Trim();
                switch (caption)
                {
                    case "Group":
                        originalSource.Column.Width = 75.0;
                        return;

                    case "Select":
                        originalSource.Column.Width = 45.0;
                        return;

                    case "Name":
                        SetResizeWidth(originalSource, 150, 300);
                        return;

                    case "Size":
                        originalSource.Column.Width = 100.0;
                        return;

                    case "Modified Date":
                        SetResizeWidth(originalSource, 130, 150);
                        return;

                    case "Type":
                        originalSource.Column.Width = 90.0;
                        return;

                    case "FilePath":
                        SetResizeWidth(originalSource, 400, 1000);
                        return;

                    case "Hash":
                        SetResizeWidth(originalSource, 250, 450);
                        return;
                }
            }
        }

        /// <summary>
        /// Compares the column's rendered ActualWidth with the limits and writes Width only when it
        /// falls outside them. For example, a Name column dragged to 120 is set to 150, and one
        /// dragged to 320 is set to 300.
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

        /// <summary>
        /// Filter predicate for the list's view. FileGroup.OTHER means no filter and keeps every
        /// row; any other value keeps only rows whose FileType equals it.
        /// </summary>
        private bool FileGroupFilterChanged(object obj)
        {
            if (FileGroupFilter != FileGroup.OTHER)
            {
                return (obj as DuplicateFilesList).FileType.Equals(FileGroupFilter);
            }
            return true;
        }

        /// <summary>
        /// Walks up the visual tree starting with the object itself, so it returns childObject when
        /// that is already a T. It returns null when nothing up the chain is a T or when the input
        /// is not a DependencyObject.
        /// </summary>
        public T GetVisualParent<T>(object childObject) where T : Visual
        {
            for (DependencyObject current = childObject as DependencyObject; current != null; current = VisualTreeHelper.GetParent(current))
            {
                if (current is T)
                {
                    return (current as T);
                }
            }
            return null;
        }

        private void HISTORY_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            LoadHistory();
        }

        /// <summary>
        /// Loads details only when an item was added to the selection, not when the selection is
        /// cleared. Any failure is shown as a message box instead of propagating.
        /// </summary>
        private void lvBackUps_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count > 0)
                {
                    LoadHistoryDetails();
                }
            }
            catch (Exception ss)
            {
                MessageBox.Show(ss.Message);
            }
        }

        /// <summary>
        /// Lets the user pick several folders at once and adds each one that Functions.ISItemExist
        /// does not report as already in the include list. The first entry is selected and the UI
        /// is re-enabled after each addition.
        /// </summary>
        private void btnAddIncludeDir_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                foreach (string filename in dialog.FileNames)
                {
                    if (!Functions.ISItemExist(lstIncludeDir, filename))
                    {
                        ListBoxItem item = new ListBoxItem();
                        item.Content = filename;
                        lstIncludeDir.Items.Add(item);
                        lstIncludeDir.SelectedIndex = 0;
                        EnableUI();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the selected include folder and moves the selection to a neighbour. Removal is
        /// blocked in mode 2, the iTunes scan.
        /// </summary>
        private void btnRemIncludeDir_Click(object sender, RoutedEventArgs e)
        {
            if (FileScanMode != 2)
            {
                int selectedIndex = lstIncludeDir.SelectedIndex;
                if (lstIncludeDir.Items.Count >= 1)
                {
                    lstIncludeDir.Items.RemoveAt(lstIncludeDir.SelectedIndex);
                    // After the first entry is removed, the new first entry is selected. In every
                    // other case the previous index is selected; for example, removing index 3
                    // selects 2, and removing the only entry leaves -1, meaning no selection.
                    if ((selectedIndex == 0) && (lstIncludeDir.Items.Count > 0))
                    {
                        lstIncludeDir.SelectedIndex = 0;
                    }
                    else
                    {
                        lstIncludeDir.SelectedIndex = selectedIndex -= 1;
                    }
                }
            }
        }

        private void btnAddExcludeDir_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.IsFolderPicker = true;
            dialog.Multiselect = true;
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                foreach (string filename in dialog.FileNames)
                {
                    if (!Functions.ISItemExist(lstExcludeDir, filename))
                    {
                        ListBoxItem item = new ListBoxItem();
                        item.Content = filename;
                        lstExcludeDir.Items.Add(item);
                        lstExcludeDir.SelectedIndex = 0;
                        EnableUI();
                    }
                }
            }
        }

        /// <summary>
        /// Same removal and reselection rules as the include list, but with no scan-mode
        /// restriction.
        /// </summary>
        private void btnRemExcludeDir_Click(object sender, RoutedEventArgs e)
        {
            int selectedIndex = lstExcludeDir.SelectedIndex;
            if (lstExcludeDir.Items.Count >= 1)
            {
                lstExcludeDir.Items.RemoveAt(lstExcludeDir.SelectedIndex);
                if ((selectedIndex == 0) && (lstExcludeDir.Items.Count > 0))
                {
                    lstExcludeDir.SelectedIndex = 0;
                }
                else
                {
                    lstExcludeDir.SelectedIndex = selectedIndex -= 1;
                }
            }
        }

        /// <summary>
        /// An expired license shows the expiry screen instead. Otherwise the cleanup wizard opens
        /// only when the list has rows, and it receives the duplicate count, the scanned count, the
        /// formatted wasted size and the exact byte count.
        /// </summary>
        private void btnQuickfix_Click(object sender, RoutedEventArgs e)
        {
            if (AppSettings.Settings.Default.SoftwareExpired)
            {
                expireSoftwareScreen();
            }
            else if (lvFiles.Items.Count > 0)
            {
                string wastedSpace = string.Format("{0} Bytes", WastedSpaceInBytes.ToString());
                wzManger.LuanchWizard(lblDuplicateCount.Text, TotalFileScan.ToString(), lblWastedMemCount.Text, wastedSpace);                
            }             
        }

        /// <summary>
        /// Writes the rows of lvFiles to a CSV file. Items reflects the list's current view, so
        /// rows hidden by the file-type filter are not written. Group header rows become a line
        /// with only the name filled in.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {          
            if (lvFiles.Items.Count > 0)
            {
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.DefaultExt = ".csv";
                dialog.Filter = "Text documents (.csv)|*.csv";
                if (dialog.ShowDialog() == true)
                {
                    // The extension is dropped and "_" plus the current tick count is appended
                    // before ".csv", so each export gets its own file next to the chosen name
                    // rather than replacing it.
                    string txmFilename = string.Concat(new object[] { Path.ChangeExtension(dialog.FileName, null), "_", DateTime.Now.Ticks.ToString(), ".csv" });
                    // The list is disabled while rows are enumerated and written, and re-enabled
                    // below whether the write succeeded or failed.
                    lvFiles.IsEnabled = false;
                    StreamWriter sw = null;
                    // Each field is quoted, with inner quotes doubled, so a comma in a name or path
                    // stays inside its column.
                    string Csv(object field) => "\"" + Convert.ToString(field).Replace("\"", "\"\"") + "\"";
                    try
                    {
                        sw = File.CreateText(txmFilename);
                        //Write Headers
                        if (FileScanMode == 0)
                        {
                            // The header row depends on the scan mode. Mode 0 has six columns, and
                            // the music modes add six tag columns before HashCode, matching the
                            // row layouts below.
                            sw.Write("Name, Type, Size, Modified Date, FilePath, HashCode");
                        }
                        else
                        {
                            sw.Write("Name, Type, Size, Modified Date, FilePath, Title, Album, Artist, Track, Duration, BitRate, HashCode");
                        }
                        sw.Write(sw.NewLine);
                        foreach (DuplicateFilesList list in lvFiles.Items)
                        {
                            if (list.IsGroup)
                            {
                                // Group rows fill the first column and leave the remaining columns
                                // empty so the column count stays aligned with the header.
                                sw.Write(Csv(list.Name) + ", , , , , ");
                            }
                            else if (FileScanMode == 0)
                            {
                                sw.Write(Csv(list.Name) + "," + Csv(list.Type) + "," + Csv(list.Size) + "," + Csv(list.ModifiedDate) + "," + Csv(list.FilePath) + "," + Csv(list.HashCode));
                            }
                            else
                            {
                                sw.Write(Csv(list.Name) + ","
                                    + Csv(list.Type) + ","
                                    + Csv(list.Size) + ","
                                    + Csv(list.ModifiedDate) + ","
                                    + Csv(list.FilePath) + ","
                                    + Csv(list.Tags.Title) + ","
                                    + Csv(list.Tags.Album) + ","
                                    + Csv(list.Tags.Artist) + ","
                                    + Csv(list.Tags.Track) + ","
                                    + Csv(list.Tags.Duration) + ","
                                    + Csv(list.Tags.BitRate) + ","
                                    + Csv(list.HashCode));
                            }
                            sw.Write(sw.NewLine);
                        }
                        sw.Close();
                        CustomMessageBox.Show(win, "Operation performed successfully.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    catch (Exception exception)
                    {
                        CustomMessageBox.Show(exception.Message, "Could not save file !", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        sw?.Close();
                    }
                    // Reached after both the success path and the error path, since the catch only
                    // reports the exception.
                    lvFiles.IsEnabled = true;
                }

            }

        }

        /// <summary>
        /// Starts a scan. Modes 1 and 2 (music and iTunes) take the first branch and every other
        /// mode takes the file-search branch. Both branches validate the options, create a new
        /// TransactionWriter, run the finder synchronously, rebuild lvFiles, compute statistics,
        /// sort and filter the view, and record the transaction. If _computing is already set, the
        /// click calls _finder.Stop instead of scanning.
        /// </summary>
        private void ButtonScan_Click(object sender, RoutedEventArgs e)
        {
            if (FileScanMode == 1 || FileScanMode == 2)
            {
                try
                {
                    // ApplyMusicModeSettings returning false ends the click without scanning.
                    if (!ApplyMusicModeSettings()) return;
                    // The scan proceeds only if at least one music tag or the file content option
                    // is checked. All seven must be unchecked to reach the error.
                    if (!chkTitle.IsChecked.Value)
                    {
                        if (!chkAlbum.IsChecked.Value)
                        {
                            if (!chkArtist.IsChecked.Value)
                            {
                                if (!chkBitRate.IsChecked.Value)
                                {
                                    if (!chkTrack.IsChecked.Value)
                                    {
                                        if (!chkDuration.IsChecked.Value)
                                        {
                                            if (!chkContent.IsChecked.Value)
                                            {
                                                CustomMessageBox.Show("Please select at least one music tag or File Content option to perform scan", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Any exception from the existence check is treated as the library file being
                    // absent. Only mode 2 stops on this.
                    bool iTuneLibExist = false;
                    try
                    {
                        iTuneLibExist = File.Exists(ItuneFilePath);
                    }
                    catch
                    {
                        iTuneLibExist = false;
                    }

                    if (FileScanMode == 2 && !iTuneLibExist)
                    {
                        CustomMessageBox.Show(@"Clone Files Checker cannot access the iTunes Library XML file. In the iTunes user interface, go to Edit > Preferences > Advanced (tab). Select the checkbox for Share iTunes Library XML with other applications and click OK.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }

                    btnScan.IsEnabled = false;
                    // The transaction id comes from the current tick count. The time string uses
                    // the day, month and 12-hour clock, and the action starts as NOACTION until
                    // something is done with the results.
                    TransactionId = "Trans-" + DateTime.Now.Ticks.ToString();
                    TWriter = new TransactionWriter();
                    TWriter.TransactionId = TransactionId;
                    TWriter.TransactionDate = DateTime.Now;
                    TWriter.TransactionTime = TWriter.TransactionDate.ToString("dddd, MMMM dd   hh:mm tt");
                    TWriter.ActionPerformed = ActionSet.NOACTION.ToString();
                    long timeTaken = 0L;
                    bool scanCompleted = false;
                    TotalFileScan = 0;
                    this.pgb.Reset();
                    // _computing guards against a second scan starting. It is set before the
                    // finder runs and cleared after the results are shown or when an exception is
                    // caught.
                    if (!this._computing)
                    {
                        if (this.BeginComputing != null)
                        {
                            this.BeginComputing();
                        }
                        this.AddProgressBarView();
                        this.DisableUI(true);
                        lvFiles.IsEnabled = false;
                        this.pgb.Visibility = Visibility.Visible;
                        this.pgb.SetProgressText(0, 5, "", "0", "");
                        this._computing = true;
                        

                        if (FileScanMode == 1)
                        {
                            scanCompleted = this._finder.GoFindMusic(ref timeTaken, ref TotalFileScan);
                        }
                        else
                        {
                            IEnumerable<string> iTunelist = from track in XDocument.Load(Functions.GetItunesLibPath()).Descendants("plist").Elements("dict").Elements("dict").Elements("dict").Descendants("key").Where<XElement>(delegate (XElement x)
                            {
                                return x.Value == "Location";
                            })
                            select track.ElementsAfterSelf().FirstOrDefault<XElement>().Value.ToString().Replace("file://localhost/", "");
                            scanCompleted = this._finder.GoFindITunesMusic(ref timeTaken, ref TotalFileScan, iTunelist.ToList<string>());
                        }
                        this.pgb.SetProgressText(5, 5, "Adding results to list", "0", "");
                        // A new collection is bound to the list for each scan, and the status
                        // handler is removed before being added so it is attached only once
                        // however many scans run.
                        this.lstCollection = new ObservableCollection<DuplicateFilesList>();
                        lvFiles.ItemsSource = lstCollection;
                        lvFiles.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
                        lvFiles.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
                        int gpNumber = 0;
                        this.AddToMusicListView(true, true);
                        this.pgb.Visibility = Visibility.Hidden;
                        // If _computing is false at this point, the transaction is discarded: it
                        // is neither saved nor added to the history list.
                        if (this._computing)
                        {
                            calculateStats(gpNumber);
                            // timeTaken is in 100-nanosecond ticks; dividing by 10,000,000 gives
                            // seconds. For example, 25,000,000 ticks gives 2.5 seconds.
                            TimeSpan span = TimeSpan.FromSeconds((double)timeTaken / 0x989680L);
                            TWriter.TimeTaken = string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", new object[] { span.Hours, span.Minutes, span.Seconds, span.Milliseconds });
                            TWriter.FileScanMode = FileScanMode == 1 ? "Music Search" : "iTunes Search";
                            TWriter.Save();
                        }
                        else
                        {
                            TWriter = null;
                        }
                        this._computing = false;
                        lvFiles.IsEnabled = true;
                        if (lvFiles.Items.Count > 0)
                        {
                            // Selects the row at index 1, not the first row, and loads its
                            // preview.
                            lvFiles.SelectedIndex = 1;
                            LoadPerview(lvFiles.SelectedItem as DuplicateFilesList);
                        }
                        FileGroupFilter = FileGroup.OTHER;
                        // The view is sorted by the fourth column's header, and the filter is
                        // attached with FileGroupFilter set to OTHER, so every row is shown until
                        // a type filter is chosen.
                        CollectionView view = CollectionViewSource.GetDefaultView(lvFiles.ItemsSource) as CollectionView;
                        GridViewColumnHeader column = (lvFiles.View as GridView).Columns[3].Header as GridViewColumnHeader;
                        ListSortDirection direction;
                        SortListView(column, out direction);
                        view.Filter = new Predicate<object>(FileGroupFilterChanged);

                        EnableUI();
                        btnScan.IsEnabled = true;

                        // The history collection is created on demand, and each new transaction is
                        // inserted at index 0 so the newest appears first.
                        if (lstTransactions == null)
                        {
                            lstTransactions = new ObservableCollection<TransactionWriter>();
                        }
                        if (TWriter != null && lstTransactions != null)
                        {
                            lstTransactions.Insert(0, TWriter);
                        }
                        

                        // For the music modes the modal content is hidden in both branches, and
                        // the memory-handling call is made only when the list came back empty.
                        if (lvFiles.Items.Count > 0)
                        {
                            string wastedSpace = string.Format("{0} Bytes", WastedSpaceInBytes.ToString());
                            btnScan.IsEnabled = true;
                            this.modalPresenter.HideModalContent();
                        }
                        else
                        {
                            this.HandleMemoryLeak();
                            btnScan.IsEnabled = true;
                            this.modalPresenter.HideModalContent();
                        }
                        // EndComputing receives the elapsed ticks only when the finder reported
                        // that the scan completed.
                        if (scanCompleted && (this.EndComputing != null))
                        {
                            this.EndComputing(timeTaken);
                        }
                    }
                    else
                        this._finder.Stop();
                }
                catch (Exception exception)
                {
                    // On any failure the window is reactivated and the error is shown. Listeners
                    // get EndComputing with zero, the finder is stopped and the scan button is
                    // re-enabled, so a new scan can start.
                    this.SetFormActive();
                    CustomMessageBox.Show(exception.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (this.EndComputing != null)
                    {
                        this.EndComputing(0L);
                    }
                    this._finder.Stop();
                    this._computing = false;
                    btnScan.IsEnabled = true;
                    this.modalPresenter.HideModalContent();
                    this.HandleMemoryLeak();
                }
            }
            else
            {
                try
                {
                    // ApplySettings returning false ends the click before any scan state changes.
                    if (!ApplySettings()) return;
                     
                    // When "include all types" is off, the finder's included extension list must
                    // hold at least one entry.
                    if (!chkIncludeAllType.IsChecked.Value)
                    {
                        if (_finder.FileEnumerator.IncludedExtensions.Count < 1)
                        {
                            CustomMessageBox.Show("Please select at least one file type to perform scan", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                    btnScan.IsEnabled = false;
                    TransactionId = "Trans-" + DateTime.Now.Ticks.ToString();
                    TWriter = null;
                    TWriter = new TransactionWriter();
                    TWriter.TransactionId = TransactionId;
                    TWriter.TransactionDate = DateTime.Now;
                    TWriter.TransactionTime = TWriter.TransactionDate.ToString("dddd, MMMM dd   hh:mm tt");
                    TWriter.ActionPerformed = ActionSet.NOACTION.ToString();
                    long timeTaken = 0L;
                    bool scanCompleted = false;
                    TotalFileScan = 0;
                    this.pgb.Reset();
                    if (!this._computing)
                    {
                        if (this.BeginComputing != null)
                        {
                            this.BeginComputing();
                        }
                        this.AddProgressBarView();
                        this.DisableUI(true);
                        lvFiles.IsEnabled = false;
                        this.pgb.Visibility = Visibility.Visible;
                        this.pgb.SetProgressText(0, 5, "", "0", "");
                        this._computing = true;

                        // The finder runs synchronously on this call and returns whether the scan
                        // completed. It fills timeTaken with elapsed ticks and TotalFileScan with
                        // the number of files scanned.
                        scanCompleted = this._finder.Go(ref timeTaken, ref TotalFileScan);
                        this.pgb.SetProgressText(5, 5, "Adding results to list", "0", "");
                        lstCollection = null;
                        this.lstCollection = new ObservableCollection<DuplicateFilesList>();
                        lvFiles.ItemsSource = lstCollection; 
                        lvFiles.ItemContainerGenerator.StatusChanged -= new EventHandler(ItemContainerGenerator_StatusChanged);
                        lvFiles.ItemContainerGenerator.StatusChanged += new EventHandler(ItemContainerGenerator_StatusChanged);
                        int gpNumber = 0;
                        this.AddToListView(true, true);
                        this.pgb.Visibility = Visibility.Hidden;

                        if (this._computing)
                        {
                            calculateStats(gpNumber);
                            // Same ticks-to-seconds conversion as the music path.
                            TimeSpan span = TimeSpan.FromSeconds((double)timeTaken / 0x989680L);
                            TWriter.TimeTaken = string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms", new object[] { span.Hours, span.Minutes, span.Seconds, span.Milliseconds });
                            TWriter.FileScanMode = "File Search";
                            TWriter.Save();
                        }
                        else
                        {
                            TWriter = null;
                        }
                        _computing = false;
                        lvFiles.IsEnabled = true;
                        if (lvFiles.Items.Count > 0)
                        {
                            lvFiles.SelectedIndex = 1;
                            LoadPerview(lvFiles.SelectedItem as DuplicateFilesList);
                        }
                        FileGroupFilter = FileGroup.OTHER;
                        CollectionView view = CollectionViewSource.GetDefaultView(lvFiles.ItemsSource) as CollectionView;
                        GridViewColumnHeader column = (lvFiles.View as GridView).Columns[3].Header as GridViewColumnHeader;
                        ListSortDirection direction;
                        SortListView(column, out direction);
                        view.Filter = new Predicate<object>(FileGroupFilterChanged);

                        EnableUI();
                        btnScan.IsEnabled = true;
                        if (lstTransactions == null)
                        {
                            lstTransactions = new ObservableCollection<TransactionWriter>();
                        }
                        if (TWriter != null && lstTransactions != null)
                        {
                            lstTransactions.Insert(0, TWriter);
                        }
                        // Unlike the music path, a file search with results opens the cleanup
                        // wizard at once, with the same arguments as Quickfix. An empty result
                        // instead hides the modal content.
                        if (lvFiles.Items.Count > 0)
                        {
                            string wastedSpace = string.Format("{0} Bytes", WastedSpaceInBytes.ToString());
                            wzManger.LuanchWizard(lblDuplicateCount.Text, TotalFileScan.ToString(), lblWastedMemCount.Text, wastedSpace);
                        }
                        else
                        {
                            this.HandleMemoryLeak();
                            btnScan.IsEnabled = true;
                            this.modalPresenter.HideModalContent();
                        }
                        if (scanCompleted && (this.EndComputing != null))
                        {
                            this.EndComputing(timeTaken);
                        }
                    }
                    else
                        this._finder.Stop();
                }
                catch (Exception exception)
                {
                    this.SetFormActive();
                    CustomMessageBox.Show(exception.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                    if (this.EndComputing != null)
                    {
                        this.EndComputing(0L);
                    }
                    this._finder.Stop();
                    this._computing = false;
                    btnScan.IsEnabled = true;
                    this.modalPresenter.HideModalContent();
                    this.HandleMemoryLeak();
                }
            }
        }
    }
}
