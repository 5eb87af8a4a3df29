/*
 * Builds, reorders and filters the grouped duplicate list shown in lvFiles, and handles the list's
 * mode, filter, selection and context-menu clicks. With IsShowProgress true, AddToListView or
 * AddToMusicListView rebuilds lstCollection from _finder.Files and puts one header row ahead of
 * each new group. With false, the same method only reorders the rows already there, on a
 * BackgroundWorker. FileScanMode, set in FileMode_Click, picks the builder: mode 0 groups by Hash,
 * and modes 1 and 2 group by key. The selection menu, the custom selector and the context menu all
 * work on the row objects behind lvFiles, so they rely on the header-then-members layout the
 * builders produce.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DuplicateFinder.Core;
using DuplicateFinder.AppSettings;
using Settings = DuplicateFinder.AppSettings.Settings;
using DuplicateFinder.Extension;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using DuplicateFinder.UserControls;
using DuplicateFinder.Model;
using Forms = System.Windows.Forms;
using DuplicateFinder;
using System.Windows.Media.Animation;
using ProgressBar;

namespace DuplicateFinder {
    public partial class MainWindow : Window {

        //Private Method
        private void AddToListView(bool IsShowProgress, bool descending) {

            //Grouping the file based on key hashcode
            Dictionary<string, int> groupcollections = new Dictionary<string, int>();
            // With IsShowProgress true, this rebuilds lstCollection from _finder.Files and groups
            // files by Hash; with false, it only reorders the rows lstCollection already holds.
            // groupcollections maps each hash to its group number, and grpsequence holds the last
            // number handed out.
            int processedCount = 0, grpsequence = 0, totalcount = _finder.Files.Count;

            // lvUsersColumnHeader_Click passes false, so a header click never regroups files; it
            // reorders every row, headers included, by SizeLong then GrpNumber.
            if (!IsShowProgress) {
                this.ShowProgress(true);
                using (BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true }) {
                    // OrderBy buffers all of lstCollection on the first MoveNext, before the first
                    // ReportProgress, so the Clear in ProgressChanged does not disturb this loop.
                    // LINQ's sort is stable, so a header, which shares SizeLong and GrpNumber with
                    // its group's first file, keeps its place ahead of it. ThenBy stays ascending,
                    // so descending flips only the size order.
                    worker.DoWork += new DoWorkEventHandler((s, d) => {
                        foreach (DuplicateFilesList groupitem in
                            descending ? lstCollection.OrderByDescending(x => x.SizeLong).ThenBy(y => y.GrpNumber) :
                                         lstCollection.OrderBy(x => x.SizeLong).ThenBy(y => y.GrpNumber)) {
                            // The running index is passed as the progress percentage, so 0 marks
                            // the first row; the row object itself goes in UserState.
                            worker.ReportProgress(processedCount, groupitem);
                            processedCount++;
                        }
                    });
                    worker.ProgressChanged += new ProgressChangedEventHandler((sender, args) => {
                        // ProgressChanged runs on the UI thread, and the first report empties the
                        // list so the reordered rows replace the old ones instead of being
                        // appended. If lstCollection is empty, nothing is reported and the list
                        // stays as it was.
                        if (args.ProgressPercentage == 0) {
                            lstCollection.Clear();
                        }

                        DuplicateFilesList groupitem = (DuplicateFilesList)args.UserState;
                        lstCollection.Add(groupitem);
                    });
                    // An exception thrown inside DoWork reaches this handler as c.Error rather
                    // than the caller.
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, c) => {
                        HideProgress(true);
                        if (c.Error != null) {
                            SetFormActive();
                            CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                        } else {
                            lvFiles.Items.Refresh();
                            lvFiles.IsEnabled = true;
                        }
                    });

                    worker.RunWorkerAsync();
                }
            } else {
                // Rebuild path: the old rows are discarded, and one row per file plus one header
                // per group is added in Size-then-Hash order. The Hash tie-break stays ascending
                // even when descending is true.
                lstCollection.Clear();
                foreach (cSimpleFile currentItem in
                            descending ? _finder.Files.OrderByDescending(x => x.Size).ThenBy(y => y.Hash) :
                                         _finder.Files.OrderBy(x => x.Size).ThenBy(y => y.Hash)) {

                    DuplicateFilesList fStruct = new DuplicateFilesList();
                    fStruct.FilePath = currentItem.Path;
                    // The display name is the text after the last backslash; a path with no
                    // backslash keeps its whole text.
                    fStruct.Name = currentItem.Path.Split('\\').Last().ToString();
                    fStruct.Type = cFile.GetFileExtension(currentItem.Path);
                    fStruct.SizeLong = currentItem.Size;
                    // SizeLong keeps the raw byte count that the sorts use, while Size is the
                    // formatted text shown in the list.
                    fStruct.Size = Misc.GetFormatedSize(Convert.ToDecimal(currentItem.Size), 3, true);
                    fStruct.HashCode = currentItem.Hash;
                    fStruct.CreationDate = currentItem.get_Date(FileEnumerator.DATE_TYPE.DATE_CREATE);
                    fStruct.LastWriteDate = currentItem.get_Date(FileEnumerator.DATE_TYPE.DATE_MODIFIED);
                    fStruct.Key = currentItem.key;
                    fStruct.FileType = DuplicateFilesList.GetFileType(fStruct.Type);
                    fStruct.ActionDone = false;

                    int grpVal = 0;
                    // The first file with a given hash opens a new group, and a header row is
                    // inserted just before it; later files with that hash reuse the number.
                    // Example, ascending: A(10 bytes, h1), B(10, h1) and C(20, h2) give Group: 1,
                    // A, B, Group: 2, C, with A and B at GrpNumber 1 and C at 2.
                    if (groupcollections.ContainsKey(currentItem.Hash)) {
                        grpVal = groupcollections[currentItem.Hash];
                    } else {
                        grpsequence++;
                        groupcollections.Add(currentItem.Hash, grpsequence);
                        grpVal = grpsequence;

                        // The header copies type, size, hash and BackColor from the group's first
                        // file, so it sorts and displays with its members; it is given no
                        // FilePath.
                        DuplicateFilesList grpStruct = new DuplicateFilesList();
                        grpStruct.IsGroup = true;
                        grpStruct.Name = string.Format("Group: {0}", grpsequence.ToString());
                        grpStruct.GrpNumber = grpsequence;
                        grpStruct.Type = fStruct.Type;
                        grpStruct.FileType = fStruct.FileType;
                        grpStruct.Size = fStruct.Size;
                        grpStruct.SizeLong = fStruct.SizeLong;
                        grpStruct.HashCode = fStruct.HashCode;
                        grpStruct.BackColor = fStruct.BackColor;
                        lstCollection.Add(grpStruct);
                        grpStruct = null;
                    }

                    fStruct.IsGroup = false;
                    fStruct.GrpNumber = grpVal;
                    lstCollection.Add(fStruct);
                    fStruct = null;
                    processedCount++;
                    // Progress is shown as files processed out of _finder.Files.Count.
                    if (IsShowProgress)
                        pgb.SetProgressProcessCount(processedCount, totalcount, processedCount.ToString(),"");
                }
            }
        }

        //Private Method
        private void AddToMusicListView(bool IsShowProgress, bool descending) {

            //Grouping the file based on key hashcode
            Dictionary<string, int> groupcollections = new Dictionary<string, int>();
            // This has the same two paths as AddToListView, but it groups by key instead of Hash,
            // orders by key then size, and copies each file's Tag into Tags. The header also
            // copies Key so it sorts with its group when reordered.
            int processedCount = 0, grpsequence = 0, totalcount = _finder.Files.Count;

            if (!IsShowProgress) {
                this.ShowProgress(true);
                using (BackgroundWorker worker = new BackgroundWorker() { WorkerReportsProgress = true }) {
                    worker.DoWork += new DoWorkEventHandler((s, d) => {
                        // This reorders the existing rows by Key then SizeLong; descending flips
                        // only the key order, and the size tie-break stays ascending. A header
                        // carries its group's smallest size, so the stable sort keeps it ahead of
                        // its members. The buffering and the first-report Clear work as in
                        // AddToListView.
                        foreach (DuplicateFilesList groupitem in
                             descending ? lstCollection.OrderByDescending(x => x.Key).ThenBy(y => y.SizeLong) :
                                          lstCollection.OrderBy(x => x.Key).ThenBy(y => y.SizeLong)) {
                            worker.ReportProgress(processedCount, groupitem);
                            processedCount++;
                        }
                    });
                    worker.ProgressChanged += new ProgressChangedEventHandler((sender, args) => {
                        if (args.ProgressPercentage == 0) {
                            lstCollection.Clear();
                        }

                        DuplicateFilesList groupitem = (DuplicateFilesList)args.UserState;
                        lstCollection.Add(groupitem);
                    });
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, c) => {
                        HideProgress(true);
                        if (c.Error != null) {
                            SetFormActive();
                            CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                        } else {
                            lvFiles.Items.Refresh();
                            lvFiles.IsEnabled = true;
                        }
                    });

                    worker.RunWorkerAsync();
                }
            } else {
                lstCollection.Clear();
                // Files with equal key are adjacent in this order, so each header lands right
                // before its group's first, smallest file.
                foreach (cSimpleFile currentItem in
                             descending ? _finder.Files.OrderByDescending(x => x.key).ThenBy(y => y.Size) :
                                          _finder.Files.OrderBy(x => x.key).ThenBy(y => y.Size)) {

                    DuplicateFilesList fStruct = new DuplicateFilesList();
                    fStruct.FilePath = currentItem.Path;
                    fStruct.Name = currentItem.Path.Split('\\').Last().ToString();
                    fStruct.Type = cFile.GetFileExtension(currentItem.Path);
                    fStruct.SizeLong = currentItem.Size;
                    fStruct.Size = Misc.GetFormatedSize(Convert.ToDecimal(currentItem.Size), 3, true);
                    fStruct.HashCode = currentItem.Hash;
                    fStruct.CreationDate = currentItem.get_Date(FileEnumerator.DATE_TYPE.DATE_CREATE);
                    fStruct.LastWriteDate = currentItem.get_Date(FileEnumerator.DATE_TYPE.DATE_MODIFIED);
                    fStruct.Key = currentItem.key;
                    // Only this music view fills Tags, built from the file's Tag.
                    fStruct.Tags = new Tag(currentItem.Tag);
                    fStruct.FileType = DuplicateFilesList.GetFileType(fStruct.Type);
                    fStruct.ActionDone = false;

                    int grpVal = 0;
                    // Grouping here uses key, so the header's HashCode is only that of the group's
                    // first file.
                    if (groupcollections.ContainsKey(currentItem.key)) {
                        grpVal = groupcollections[currentItem.key];
                    } else {
                        grpsequence++;
                        groupcollections.Add(currentItem.key, grpsequence);
                        grpVal = grpsequence;

                        DuplicateFilesList grpStruct = new DuplicateFilesList();
                        grpStruct.IsGroup = true;
                        grpStruct.Name = string.Format("Group: {0}", grpsequence.ToString());
                        grpStruct.GrpNumber = grpsequence;
                        grpStruct.Type = fStruct.Type;
                        grpStruct.FileType = fStruct.FileType;
                        grpStruct.Size = fStruct.Size;
                        grpStruct.Key = fStruct.Key;
                        grpStruct.SizeLong = fStruct.SizeLong;
                        grpStruct.HashCode = fStruct.HashCode;
                        grpStruct.BackColor = fStruct.BackColor;
                        lstCollection.Add(grpStruct);
                        grpStruct = null;
                    }

                    fStruct.IsGroup = false;
                    fStruct.GrpNumber = grpVal;
                    lstCollection.Add(fStruct);
                    fStruct = null;
                    processedCount++;
                    if (IsShowProgress)
                        pgb.SetProgressProcessCount(processedCount, totalcount, processedCount.ToString(), "");
                }
            }
        }

        //Inner wizard dialogues
        private void AddProgressBarView() {
            // Replaces whatever the modal panel held with the shared progress bar pgb, then shows
            // the modal layer.
            this.pnlModelContent.Children.Clear();
            this.pnlModelContent.Children.Add(pgb);
            this.modalPresenter.ShowModalContent();
        }

        //----------public events--------------
        private void lvUsersColumnHeader_Click(object sender, RoutedEventArgs e) {
            // Perform sorting on the clicked column
            GridViewColumnHeader headerClicked = sender as GridViewColumnHeader;

            // Whichever column is clicked, rows are reordered by size in mode 0 or by key in modes
            // 1 and 2; the column only sets the direction and the arrow. Passing false selects the
            // background reorder rather than a rebuild.
            ListSortDirection direction;
            SortListView(headerClicked, out direction);

            if (FileScanMode == 0)
                AddToListView(false, direction == ListSortDirection.Descending);
            else
                AddToMusicListView(false, direction == ListSortDirection.Descending);
        }

        /// <summary>
        /// Moves the sort arrow to column and works out the next direction: a new column starts
        /// descending, and repeated clicks on the same column alternate between ascending and
        /// descending. column.Tag must be non-null, or the ToString call throws.
        /// </summary>
        private void SortListView(GridViewColumnHeader column, out ListSortDirection newDir) {
            string header = column.Tag.ToString();

            // On the first click there is no previous column or adorner to remove.
            // SortDescriptions is cleared so the view adds no sort of its own over the order the
            // builders produce.
            if (listViewSortCol != null) {
                AdornerLayer.GetAdornerLayer(listViewSortCol).Remove(listViewSortAdorner);
                lvFiles.Items.SortDescriptions.Clear();
            }

            newDir = ListSortDirection.Descending;
            // listViewSortAdorner still holds the previous click's adorner at this point, so its
            // Direction is the current direction.
            if (listViewSortCol == column && listViewSortAdorner.Direction == newDir)
                newDir = ListSortDirection.Ascending;

            listViewSortCol = column;
            listViewSortAdorner = new SortAdorner(listViewSortCol, newDir);
            AdornerLayer.GetAdornerLayer(listViewSortCol).Add(listViewSortAdorner);
        }

        /// <summary>
        /// Switches between scan modes 0, 1 and 2 from a group of toggle buttons, and reloads the
        /// options panel for the chosen mode.
        /// </summary>
        private void FileMode_Click(object sender, RoutedEventArgs e) {

            // The prompt appears only when the list has rows. Declining leaves FileScanMode
            // unchanged and forces the clicked button back to unchecked.
            if (lvFiles.Items.Count > 0 && CustomMessageBox.Show(this.win,
                "Switching the scan mode will clear the last scan results. Proceed?", "Clone Files Checker",
                                            MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) {
                e.Handled = true;
                (sender as ToggleButton).IsChecked = false;
                return;
            }
            // The toggle buttons act as a radio group: every ToggleButton child of the sender's
            // parent is unchecked, then the sender is checked. Children that are not ToggleButtons
            // are skipped.
            int groupcount = VisualTreeHelper.GetChildrenCount((sender as ToggleButton).Parent);
            for (int i = 0; i < groupcount; i++) {
                ToggleButton tb = VisualTreeHelper.GetChild((sender as ToggleButton).Parent, i) as ToggleButton;
                if (tb != null) {
                    tb.IsChecked = false;
                }
            }
            (sender as ToggleButton).IsChecked = true;

            // The mode comes from the button's name; any name other than these three leaves
            // FileScanMode unchanged.
            if ((sender as ToggleButton).Name == "BtnFileSearchMode") {
                FileScanMode = 0;
            }
            if ((sender as ToggleButton).Name == "BtnMusicSearchMode") {
                FileScanMode = 1;
            }
            if ((sender as ToggleButton).Name == "BtnItunesSearchMode") {
                FileScanMode = 2;
            }

            if (FileScanMode == 0) {
                if (pnlFileMode != null) pnlFileMode.Visibility = Visibility.Visible;
                // In file mode, the UI reload, popup height and Quickfix button change only when
                // pnlMusicMode is non-null.
                if (pnlMusicMode != null) {
                    pnlMusicMode.Visibility = Visibility.Collapsed;
                    this.DisableUI(true);
                    this.LoadFileModeUI();                    
                    this.grdPopUp.Height = 203;
                    this.btnQuickfix.Visibility = Visibility.Visible;
                }
            } else {
                if (pnlFileMode != null) pnlFileMode.Visibility = Visibility.Collapsed;
                if (pnlMusicMode != null) {
                    pnlMusicMode.Visibility = Visibility.Visible;
                    this.btnRemoveDeadLink.Visibility = Visibility.Collapsed;
                    this.DisableUI(true);
                    // Music and iTunes modes share the default music options. Only iTunes mode
                    // shows the dead-link button, which is collapsed first so mode 1 never keeps
                    // it visible from mode 2.
                    this.LoadDefaultMusicOptions();
                    if (FileScanMode == 1) {
                        this.LoadMusicModeUI();
                    } else {
                        this.LoadItuneModeUI();
                        this.btnRemoveDeadLink.Visibility = Visibility.Visible;
                    }

                    //Reposition the popup
                    this.grdPopUp.Height = 335;
                    // Hidden rather than Collapsed, so the button keeps its layout space.
                    this.btnQuickfix.Visibility = Visibility.Hidden;

                    // Unless Settings.Default.DoNotShowAlert is set, an info dialogue replaces the
                    // modal content, with its close button and action event wired to this window's
                    // handlers.
                    if (!Settings.Default.DoNotShowAlert) {
                        pnlModelContent.Children.Clear();
                        var infoDialogue = new InfoDialogue();
                        infoDialogue.btnClose.Click += new RoutedEventHandler(btnActionWizardClose_Click);
                        infoDialogue.InfoDialogueActionEventHandler += new RoutedEventHandler(infoDialogue_InfoDialogueActionEventHandler);
                        pnlModelContent.Children.Add(infoDialogue);
                        modalPresenter.ShowModalContent();
                    }
                }
            }
        }

        private void ToggleButton_Click(object sender, RoutedEventArgs e) {
            // Uses the same radio-group behaviour as FileMode_Click.
            int groupcount = VisualTreeHelper.GetChildrenCount((sender as ToggleButton).Parent);
            for (int i = 0; i < groupcount; i++) {
                ToggleButton tb = VisualTreeHelper.GetChild((sender as ToggleButton).Parent, i) as ToggleButton;
                if (tb != null) {
                    tb.IsChecked = false;
                }
            }
            (sender as ToggleButton).IsChecked = true;

            // The filter changes only when there are rows; the buttons still toggle when the list
            // is empty. The All button maps to FileGroup.OTHER.
            if (lstCollection != null && lstCollection.Count > 0) {
                if ((sender as ToggleButton).Name == "btnAllFileFilter") {
                    FileGroupFilter = FileGroup.OTHER;
                }
                if ((sender as ToggleButton).Name == "btnDocFilter") {
                    FileGroupFilter = FileGroup.DOC;
                }
                if ((sender as ToggleButton).Name == "btnArcheiveFilter") {
                    FileGroupFilter = FileGroup.ARCHIEVE;
                }
                if ((sender as ToggleButton).Name == "btnMusicFilter") {
                    FileGroupFilter = FileGroup.MUSIC;
                }
                if ((sender as ToggleButton).Name == "btnVideoFilter") {
                    FileGroupFilter = FileGroup.VIDEO;
                }
                if ((sender as ToggleButton).Name == "btnImageFilter") {
                    FileGroupFilter = FileGroup.IMAGES;
                }


                ShowProgress();
                // Refresh makes the default view re-evaluate its items, so any filter on the view
                // is applied again after FileGroupFilter changes. The list then scrolls back to
                // the top.
                CollectionViewSource.GetDefaultView(lvFiles.ItemsSource).Refresh();
                this.FindVisualChild<ScrollViewer>(lvFiles).ScrollToTop();
                lvFiles.UpdateLayout();
                HideProgress();
            }
        }

        //----------Context menu click event----------
        protected void CM_OpenFile_Click(object sender, RoutedEventArgs e) {
            // Opens the selected row through the shell, and a false result is reported as a
            // deleted or moved file. A row must be selected; with a null SelectedItem, reading
            // FilePath throws.
            cFile duplicateFile = new cFile(((DuplicateFilesList)lvFiles.SelectedItem).FilePath, false);
            if (!duplicateFile.ShellOpenFile(IntPtr.Zero)) {
                CustomMessageBox.Show("This file has been deleted/moved.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        protected void CM_OpenFileLocation_Click(object sender, RoutedEventArgs e) {
            lvFiles.IsEnabled = false;
            DuplicateFilesList selectedItem = (DuplicateFilesList)lvFiles.SelectedItem;

            // Explorer is started from the Windows directory. If windir is blank, C:\Windows\ is
            // used, and a trailing backslash is ensured before explorer.exe is appended.
            string explorerPath = System.Environment.GetEnvironmentVariable("windir");
            if (string.IsNullOrEmpty(explorerPath.Trim())) explorerPath = @"C:\Windows\";
            if (!explorerPath.EndsWith(@"\")) explorerPath = explorerPath + @"\";
            FileInfo fi = new FileInfo(selectedItem.FilePath);
            // The /select switch opens the containing folder with the file highlighted, and the
            // path is quoted so spaces survive. If the file is missing, no process starts.
            if (System.IO.File.Exists(selectedItem.FilePath)) {
                var p = new Process();
                var pi = new ProcessStartInfo(explorerPath + "explorer.exe") {
                    Arguments = "/select, \"" + fi.FullName + "\"",
                    WindowStyle = ProcessWindowStyle.Normal,
                    WorkingDirectory = explorerPath
                };
                p.StartInfo = pi;
                p.Start();
            } else {
                CustomMessageBox.Show("This file has been deleted/moved.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            lvFiles.IsEnabled = true;
        }

        protected void CM_OpenFileProperties_Click(object sender, RoutedEventArgs e) {
            lvFiles.IsEnabled = false;
            // lvFiles stays disabled while the shell property sheet is requested, and a false
            // result is reported as a missing file.
            bool openprop = cFile.ShowFileProperty(((DuplicateFilesList)lvFiles.SelectedItem).FilePath, IntPtr.Zero);
            if (!openprop) {
                CustomMessageBox.Show("This file has been deleted/moved.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            lvFiles.IsEnabled = true;
        }

        protected void CM_CopyFileData_Click(object sender, RoutedEventArgs e) {
            DuplicateFilesList selectedItem = (DuplicateFilesList)lvFiles.SelectedItem;
            string clipvalue = "";
            // The menu item's name picks the field, and each value ends with a newline. A name
            // matching none of the three copies an empty string.
            if ((sender as MenuItem).Name == "CM_CopyFileName") {
                clipvalue = selectedItem.Name + Environment.NewLine;
            }

            if ((sender as MenuItem).Name == "CM_CopyFilePath") {
                clipvalue = selectedItem.FilePath + Environment.NewLine;
            }

            if ((sender as MenuItem).Name == "CM_CopyFileHash") {
                clipvalue = selectedItem.HashCode + Environment.NewLine;
            }

            System.Windows.Clipboard.Clear();
            System.Windows.Clipboard.SetText(clipvalue);
        }

        //----------on selectoption selected----------
        private void lvFileItem_Checked(object sender, RoutedEventArgs e) {
            // Runs on each check change and rescans every row, so its cost grows with the list.
            // btnSelectProcessing stays enabled while at least one row is checked.
            int currentcheckbox = lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.Checked == true).Count();
            if (currentcheckbox > 0) {
                btnSelectProcessing.IsEnabled = true;
            } else {
                btnSelectProcessing.IsEnabled = false;
            }
        }

        private void lstSelectMenu_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Closes the selection drop-down first, then runs the rule named by the clicked item's
            // Tag.
            btnSelectionOption.IsChecked = false;
            ListBoxItem item = sender as ListBoxItem;
            // Every menu item needs a Tag; an unknown code only closes the menu and clears the
            // highlight.
            string mode = item.Tag.ToString();
            switch (mode) {
                case "LNDG":
                    SelectAllExceptMostRecentCreated();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "LODG":
                    SelectAllExceptMostOldestCreated();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "LMRDG":
                    SelectAllExceptMostRecentModified();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "LLRDG":
                    SelectAllExceptLeastRecentModified();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "SFSG":
                    SelectAllExceptMostSmallestSize();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "LFSG":
                    SelectAllExceptMostLargestSize();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "HBRG":
                    SelectAllExceptMostHighestBitRate();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "LBRG":
                    SelectAllExceptMostSmallestBitRate();
                    btnSelectProcessing.IsEnabled = true;
                    HideProgress();
                    break;
                case "CUSTOM":
                    // CUSTOM only opens the CustomSelector; the checking happens later in
                    // CustomSelector_ProcessSelectionEventHandler, which expects the selector to
                    // be the panel's first child.
                    pnlModelContent.Children.Clear();
                    var customSelector = new CustomSelector();
                    customSelector.btnClose.Click += new RoutedEventHandler(btnActionWizardClose_Click);
                    customSelector.ProcessSelectionEventHandler += new RoutedEventHandler(CustomSelector_ProcessSelectionEventHandler);
                    pnlModelContent.Children.Add(customSelector);
                    modalPresenter.ShowModalContent();
                    break;
                case "UNSELLECTALL":
                    // With every check cleared there is nothing to process, so the button is
                    // disabled.
                    UnSelectAll();
                    btnSelectProcessing.IsEnabled = false;
                    HideProgress();
                    break;
            }
            // The clicked entry is deselected so the menu keeps no highlighted item between uses.
            item.IsSelected = false;
        }

        private void CustomSelector_ProcessSelectionEventHandler(object sender, RoutedEventArgs e) {

            // The selector must still be child 0 of pnlModelContent, or this cast throws before
            // the try block is reached.
            var control = (CustomSelector)pnlModelContent.Children[0];
            lvFiles.IsEnabled = false;
            var filteredPathList = control.LstFileteredLocations;
            // IsRetain reverses the rule: false checks files inside the filtered folders, and true
            // checks files outside them.
            var isRetain = control.IsRetain;
            // The rows are read here on the UI thread; the worker only works on this copy.
            var items = lvFiles.Items.Cast<DuplicateFilesList>().ToList();
            DuplicateFilesList originalItem = null;
            try {
                using (BackgroundWorker worker = new BackgroundWorker()) {
                    worker.DoWork += new DoWorkEventHandler((s, d) => {
                        this.ShowProgress();
                        var isNeglect = false;
                        var trackers = 0;
                        // ToList copies references, so setting Checked here changes the same row
                        // objects the list shows. Rows are walked in list order, so each header
                        // comes before its members.
                        foreach (DuplicateFilesList item in items) {
                            trackers++;
                            if (item.IsGroup) {
                                // A header with ActionDone set makes isNeglect skip every file up
                                // to the next header, leaving their checks untouched. A file with
                                // its own ActionDone set is skipped individually.
                                isNeglect = item.ActionDone;
                                continue;
                            }

                            if (!isNeglect) {
                                if (!item.ActionDone) {
                                    if (IsFilePathExistInFilterList(item.FilePath, filteredPathList)) {
                                        item.Checked = (!isRetain) ? true : false;
                                    } else {
                                        item.Checked = (isRetain) ? true : false;
                                    }
                                }
                            }

                            // originalItem is always the previous file, since headers continue
                            // before this point. On the first file of a new group, the previous
                            // group is checked: if none of its files is unchecked, its first file
                            // is unchecked so one copy survives. Example: X and Y in group 2 are
                            // both inside a filter with IsRetain false, so both are checked, and X
                            // is unchecked when group 3 starts.
                            if (originalItem != null && originalItem.GrpNumber != item.GrpNumber) {
                                var anyUnchecked = items
                                    .Any(j => j.GrpNumber == originalItem.GrpNumber && !j.IsGroup && j.Checked == false);
                                if (!anyUnchecked) {
                                    var FirstItem = items
                                            .FirstOrDefault(j => j.GrpNumber == originalItem.GrpNumber && !j.IsGroup);
                                    FirstItem.Checked = false;
                                }
                                originalItem = item;
                            } else {
                                originalItem = item;
                            }

                            // The last group has no following group to trigger that check, so the
                            // check runs again after the final row.
                            if (trackers == items.Count) {
                                var anyUnchecked = items
                                    .Any(j => j.GrpNumber == originalItem.GrpNumber && !j.IsGroup && j.Checked == false);
                                if (!anyUnchecked) {
                                    var FirstItem = items
                                            .FirstOrDefault(j => j.GrpNumber == originalItem.GrpNumber && !j.IsGroup);
                                    FirstItem.Checked = false;
                                }
                            }
                        }
                        HideProgress();
                    });
                    // An exception inside DoWork arrives here as c.Error; the surrounding catch
                    // only sees failures while setting up or starting the worker.
                    worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, c) => {
                        if (c.Error != null) {
                            HideProgress();
                            SetFormActive();
                            CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                        } else {
                            lvFiles.Items.Refresh();
                            lvFiles.IsEnabled = true;
                            btnSelectProcessing.IsEnabled = true;
                        }

                    });
                    worker.RunWorkerAsync();
                }
            } catch (Exception ex) {
                HideProgress();
                SetFormActive();
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }


        /// <summary>
        /// Returns true when the file's directory matches any filter entry; with IsIncludeChild the
        /// folders under the entry match too. An empty filter list returns false.
        /// </summary>
        private bool IsFilePathExistInFilterList(string filePath, ObservableCollection<CustomSelector.FilterLocation> filteredPathList) {
            bool IsExist = false;
            // Only the file's directory is compared, not its full path.
            var testPath = Path.GetDirectoryName(filePath);
            foreach (var eachfilteredPath in filteredPathList) {
                if (eachfilteredPath.IsIncludeChild) {
                    // An IsIncludeChild entry matches its own folder or any folder below it, and
                    // the appended backslash stops a sibling with a longer name from matching.
                    // Example: entry D:\Music matches D:\Music\Rock but not D:\Music2.
                    IsExist = (testPath == eachfilteredPath.Path || testPath.StartsWith(eachfilteredPath.Path.TrimEnd('\\') + "\\")) ? true : false;
                } else {
                    // Without IsIncludeChild the directory must equal the entry exactly under
                    // ordinal, case-sensitive string equality, so a trailing backslash or
                    // different letter case on the entry prevents a match.
                    IsExist = (testPath == eachfilteredPath.Path) ? true : false;
                }
                // The first matching entry ends the loop.
                if (IsExist)
                    break;
            }
            return IsExist;
        }
    }
}
