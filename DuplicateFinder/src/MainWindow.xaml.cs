/*
 * Handles the main window's scan controls, scan-history panel and window buttons for a
 * duplicate-file search. Before a scan, ApplySettings or ApplyMusicModeSettings copies the include
 * and exclude lists, size limits, file-type filters and hash choice from the window and stored
 * settings into the shared _finder. Either one returns false to stop the scan when input is
 * invalid. While _computing is true, the stop button and window closing ask for confirmation, then
 * end either the cloud scan through IsCloudScanStoped or the _finder itself. LoadHistory reads
 * saved records newest first, and LoadHistoryDetails fills the history labels from the selected
 * record.
 */
using DuplicateFinder.Core;
using DuplicateFinder.UserControls;
using Ionic.Zip;
using System;
using System.Management;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Xml;
using YADFR.Enums;

namespace DuplicateFinder
{
    public partial class MainWindow : Window
    {
        #region Methods
        /// <summary>
        /// Runs only while a scan is computing; outside a scan the click is left unhandled and
        /// nothing happens. Answering No marks the event handled and keeps the scan going.
        /// </summary>
        private void pgb_StopEventHandler(object sender, RoutedEventArgs e)
        {
            if (_computing == true)
            {
                if (CustomMessageBox.Show("Do you want to quit the scan?", "Clone Files Checker", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Handled = true;
                    return;
                }
                // The stop route depends on the selected tab. With the Tools tab selected, the
                // running scan is a cloud scan, which is stopped through the IsCloudScanStoped
                // flag. Otherwise the local _finder is told to stop.
                if (Tools != null && Tools.IsSelected)
                {
                    IsCloudScanStoped = true;
                }
                else
                {
                    _finder.Stop();
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// Rebuilds the history list from scratch on each call, so records deleted from disk
        /// disappear. Each subfolder of the app-data path is one record candidate.
        /// </summary>
        private void LoadHistory()
        {
            // Drops the previous collection first, so a reload never mixes old and new records.
            if (lstTransactions != null) { lstTransactions.Clear(); lstTransactions = null; }
            if (Directory.Exists(Functions.APPDATAPATH)) //If the directory which store the transactions exists.
            {
                List<TransactionWriter> lstHistoryTran = new List<TransactionWriter>();
                foreach (string Folder in Directory.GetDirectories(Functions.APPDATAPATH))
                {
                    // Folders that TransactionWriter.Load cannot turn into a record come back as
                    // null and are skipped.
                    TransactionWriter Tran = TransactionWriter.Load(Folder);
                    if (Tran != null)
                        lstHistoryTran.Add(Tran);
                }
                if (lstHistoryTran.Count > 0)
                {
                    // Compares y against x to sort by date descending, so the newest record lands
                    // at index 0 and is the one selected below.
                    lstHistoryTran.Sort(new Comparison<TransactionWriter>((x, y) => DateTime.Compare(y.TransactionDate, x.TransactionDate)));
                    lstTransactions = new ObservableCollection<TransactionWriter>(lstHistoryTran);
                    lvBackUps.ItemsSource = lstTransactions;
                    lvBackUps.SelectedIndex = 0;
                }
                else
                {
                    // Reached only when the folder exists but no record loaded. Every history
                    // label is reset to "N/A" and restore is disabled.
                    txtScanDateLabel.Text = "N/A"; txtScanModeLabel.Text = "N/A";
                    txtScanTTakenLabel.Text = "N/A"; txtScanTotalDupLabel.Text = "N/A"; txtScanWastedMemLabel.Text = "N/A";
                    txtScanOriginalFiLabel.Text = "N/A"; txtScanActionLabel.Text = "N/A";
                    txtHistDocCount.Text = "N/A"; txtHistMusCount.Text = "N/A";
                    txtHistArcCount.Text = "N/A"; txtHistVideCount.Text = "N/A";
                    txtHistPicCount.Text = "N/A"; txtHistOtherCount.Text = "N/A";
                    txtScanBSizeLabel.Text = "N/A"; txtDeletedfilesSize.Text = "N/A";
                    txtDeletedfilesCount.Text = "N/A";
                    btnRestore.IsEnabled = false;
                }
            }
        }
        /// <summary>
        /// Fills the history detail labels from the selected record, or resets them to "N/A" when
        /// nothing is selected. Counts of "0" are shown as "N/A" throughout.
        /// </summary>
        private void LoadHistoryDetails()
        {
            if (lvBackUps.SelectedItem is TransactionWriter)
            {
                TransactionWriter Tran = lvBackUps.SelectedItem as TransactionWriter;
                // The format gives the full weekday, the month name, a two-digit day, the year,
                // and 12-hour time with AM/PM.
                txtScanDateLabel.Text = Tran.TransactionDate.ToString("dddd, MMMM dd yyyy  hh:mm tt");
                if (!string.IsNullOrEmpty(Tran.FileScanMode))
                    txtScanModeLabel.Text = Tran.FileScanMode;
                else
                    txtScanModeLabel.Text = "N/A";
                txtScanTTakenLabel.Text = Tran.TimeTaken;
                txtScanTotalDupLabel.Text = Tran.TotalDupicateFiles;
                txtScanWastedMemLabel.Text = Tran.WastedMemory;
                txtScanOriginalFiLabel.Text = Tran.TotalGroups;

                // Each action code sets its own label text. These four checks are separate ifs,
                // not else-ifs, but each compares one value, so at most one matches.
                if (Tran.ActionPerformed == "NOACTION")
                {
                    txtScanActionLabel.Text = "No Action";
                    txtActionAttr.Text = "Backup Size";
                }
                if (Tran.ActionPerformed == "PERMNANTDELETE")
                {
                    txtScanActionLabel.Text = "Permanent Delete";
                    txtActionAttr.Text = "Backup Size";
                }
                if (Tran.ActionPerformed == "MOVETOBIN")
                {
                    txtScanActionLabel.Text = "Moved to trash";
                    // For a trash move, the deleted count and size are filled here. The check
                    // below writes the same values again whenever the count is not null.
                    txtDeletedfilesCount.Text = Tran.deletedFilesCount == "0" ? "N/A" : Tran.deletedFilesCount;
                    txtDeletedfilesSize.Text = Tran.deletedFilesSize == "0" ? "N/A" : Tran.deletedFilesSize;

                }
                if (Tran.ActionPerformed == "MOVETOFOLDER")
                {
                    txtScanActionLabel.Text = "Moved to folder";
                    txtActionAttr.Text = "Moved Path";

                }
                // A record with a deleted count shows its own count and size; any other record
                // shows "N/A", so no earlier record's values stay on screen.
                if (Tran.ActionPerformed == "PERMNANTDELETE" || Tran.deletedFilesCount != null)
                {
                    txtDeletedfilesCount.Text = Tran.deletedFilesCount == "0" ? "N/A" : Tran.deletedFilesCount;
                    txtDeletedfilesSize.Text = Tran.deletedFilesSize == "0" ? "N/A" : Tran.deletedFilesSize;
                }
                else
                {
                    if (Tran.deletedFilesCount == null)
                    {
                        txtDeletedfilesCount.Text = "N/A";
                        txtDeletedfilesSize.Text = "N/A";

                    }
                }
                // Each per-type count that equals the string "0" is replaced by "N/A", so only
                // non-zero types show a number.
                txtHistDocCount.Text = Tran.DocumentFiles == "0" ? "N/A" : Tran.DocumentFiles;
                txtHistMusCount.Text = Tran.MusicFiles == "0" ? "N/A" : Tran.MusicFiles;
                txtHistArcCount.Text = Tran.ZipFiles == "0" ? "N/A" : Tran.ZipFiles;
                txtHistVideCount.Text = Tran.videoFiles == "0" ? "N/A" : Tran.videoFiles;
                txtHistPicCount.Text = Tran.ImageFiles == "0" ? "N/A" : Tran.ImageFiles;
                // "Other" is whatever the total leaves after the five known types. Example: a
                // total of 10 with 2 documents, 1 music, 0 archives, 3 videos and 1 image gives 10
                // − 7 = 3. All six strings must parse as integers.
                int Others = (int.Parse(Tran.TotalDupicateFiles) - (int.Parse(Tran.DocumentFiles) + int.Parse(Tran.MusicFiles) + int.Parse(Tran.ZipFiles) + int.Parse(Tran.videoFiles) + int.Parse(Tran.ImageFiles)));
                txtHistOtherCount.Text = Others == 0 ? "N/A" : Others.ToString();
                // Restore needs a stored backup and a local scan. Records from the Google Drive,
                // OneDrive or Dropbox modes keep the button disabled even when a backup exists.
                if (Tran.HasBackUp)
                {
                    txtScanBSizeLabel.Text = Tran.BackUPSize;
                    if (Tran.FileScanMode == "Google Drive" || Tran.FileScanMode == "OneDrive" || Tran.FileScanMode == "Dropbox")
                        btnRestore.IsEnabled = false;
                    else
                        btnRestore.IsEnabled = true;
                }
                else
                {
                    txtScanBSizeLabel.Text = "N/A";
                    btnRestore.IsEnabled = false;
                }
                // A folder move reuses the backup-size label to show the destination path. With a
                // non-empty path, this overrides the backup result above and enables restore for
                // local scans.
                if (Tran.ActionPerformed == "MOVETOFOLDER")
                {
                    if (!string.IsNullOrEmpty(Tran.FileMovePath))
                    {
                        txtScanBSizeLabel.Text = Tran.FileMovePath;
                        if (Tran.FileScanMode == "Google Drive" || Tran.FileScanMode == "OneDrive" || Tran.FileScanMode == "Dropbox")
                            btnRestore.IsEnabled = false;
                        else
                            btnRestore.IsEnabled = true;
                    }
                }
                if (Tran.IsRestored)
                    txtRestroreMes.Text = Tran.RestoreDate.ToString("dddd, MMMM dd yyyy  hh:mm tt");
                else
                    txtRestroreMes.Text = "N/A";
            }
            else
            {
                // No record is selected, so the labels are cleared and restore is turned off.
                txtScanDateLabel.Text = "N/A";
                txtScanTTakenLabel.Text = "N/A";
                txtScanTotalDupLabel.Text = "N/A"; txtScanWastedMemLabel.Text = "N/A"; txtScanOriginalFiLabel.Text = "N/A";
                txtScanActionLabel.Text = "N/A";
                txtHistDocCount.Text = "N/A"; txtHistMusCount.Text = "N/A";
                txtHistArcCount.Text = "N/A"; txtHistVideCount.Text = "N/A";
                txtHistPicCount.Text = "N/A"; txtHistOtherCount.Text = "N/A";
                txtScanBSizeLabel.Text = "N/A";
                btnRestore.IsEnabled = false;
            }
        }

        /// <summary>
        /// Deletes one history record folder and everything in it, including its backup.
        /// </summary>
        private void btnDeleteTran_Click(object sender, RoutedEventArgs e)
        {
            if (CustomMessageBox.Show("Do you want to delete this scan record (including its backup). Proceed?", "Clone Files Checker", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The clicked button's Tag holds the record's folder name under the app-data path.
                string TransactionName = (e.Source as Button).Tag.ToString();
                string folder = System.IO.Path.Combine(Functions.APPDATAPATH, TransactionName);
                if (Directory.Exists(folder))
                {
                    try
                    {
                        // Recursive delete, so the backup files inside the record folder go too. A
                        // failure is reported in a message box rather than thrown.
                        Directory.Delete(folder, true);
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    // The list is reloaded even after a failed delete, so it shows whatever
                    // records remain on disk.
                    LoadHistory();
                }
            }
        }

        /// <summary>
        /// Depth-first, pre-order search of the visual tree. Each child is tested before its own
        /// subtree is searched. The first match is returned, and null when none exists.
        /// </summary>
        T FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is T)
                {
                    return (T)child;
                }

                T childOfChild = FindVisualChild<T>(child);
                if (childOfChild != null)
                    return childOfChild;
            }
            return null;
        }
        /// <summary>
        /// Walks up the visual tree starting at the element itself. It returns the first element
        /// that is a T, or null once the root's parent is reached.
        /// </summary>
        public static T FindAncestor<T>(DependencyObject from)
       where T : class
        {
            if (from == null)
                return null;

            var candidate = from as T;
            return candidate ?? FindAncestor<T>(VisualTreeHelper.GetParent(from));
        }
        #endregion

        #region ClickEvents
        /// <summary>
        /// Lets the borderless window be dragged by pressing the left button on it.
        /// </summary>
        private void NonRectangularWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            About.IsSelected = true;
        }

        /// <summary>
        /// Each opening builds a new Settings control in the cleared modal panel, so no earlier
        /// instance stays in the panel. The sign-out handler is attached to this new instance
        /// before the modal is shown.
        /// </summary>
        private void btnSettings_Click(object sender, RoutedEventArgs e)
        {

            pnlModelContent.Children.Clear();
            Settings settings = new Settings(modalPresenter);
            pnlModelContent.Children.Add(settings);
            settings.RegisterActionEventHandler += settings_Click;
            modalPresenter.ShowModalContent();
        }

        /// <summary>
        /// Raised by the Settings control's action event.
        /// </summary>
        void settings_Click(object sender, RoutedEventArgs e)
        {
            // Signing out removes every stored cloud credential.
            Directory.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Clone Files Checker\\Credentials"), true);
            // This confirmation is reached only after the credentials folder delete above returns.
            CustomMessageBox.Show("You have been signed out from all cloud drives.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Builds a fresh registration view in the modal panel and connects its close, register and
        /// buy buttons before showing it.
        /// </summary>
        private void btnShowRegView_Click(object sender, RoutedEventArgs e)
        {

            pnlModelContent.Children.Clear();
            RegisterView regView = new RegisterView();
            pnlModelContent.Children.Add(regView);
            regView.btnClose.Click += new RoutedEventHandler(btnActionWizardClose_Click);
            regView.RegisterActionEventHandler += regView_RegisterActionEventHandler;
            regView.btnbuy.Click += btnbuy_Click;
            modalPresenter.ShowModalContent();
        }

        /// <summary>
        /// Opens the purchase address stored in settings. When that setting is null or empty, a
        /// built-in registration page is opened instead. The address is passed to Process.Start.
        /// </summary>
        private void btnbuy_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(DuplicateFinder.AppSettings.Settings.Default.PurchasePath))
            {
                System.Diagnostics.Process.Start(new ProcessStartInfo("https://www.vendor.example/Register.php"));
            }
            else
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DuplicateFinder.AppSettings.Settings.Default.PurchasePath));
            }
            e.Handled = true;
        }

        /// <summary>
        /// Runs after a registration action. The registration fields are refreshed only when the
        /// About tab is selected. The cloud tab text is always updated and the modal always closed.
        /// </summary>
        private void regView_RegisterActionEventHandler(object sender, RoutedEventArgs e)
        {
            if (About != null && About.IsSelected)
            {
                try
                {
                    // A local or full registration shows the stored email and key as read-only
                    // text without a border. Otherwise both fields are disabled and left empty.
                    if (DuplicateFinder.Core.AppManager.IsAppLocalRegistered() || DuplicateFinder.Core.AppManager.IsAppRegistered())
                    {
                        txtRegEmail.IsEnabled = false;
                        txtRegEmail.BorderThickness = new Thickness(0);
                        txtRegEmail.Text = Convert.ToString(DuplicateFinder.Core.RegistryHelper.GetRegistryKeyValue("RegisteredEmail"));
                        txtRegKey.IsEnabled = false;
                        txtRegKey.BorderThickness = new Thickness(0);
                        txtRegKey.Text = Convert.ToString(DuplicateFinder.Core.RegistryHelper.GetRegistryKeyValue("RegisteredKey"));
                    }
                    else
                    {
                        txtRegEmail.IsEnabled = false;
                        txtRegKey.IsEnabled = false;
                    }
                }
                catch(Exception ec)
                {
                    // Any failure while reading registration state is shown to the user, and the
                    // modal is still closed afterwards.
                    CustomMessageBox.Show(ec.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            SetCloudTabText();
            HandleMemoryLeak();
            modalPresenter.HideModalContent();
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Switches between maximized and normal using currentWinState rather than WindowState. The
        /// image-preview checkbox and the step-3 panel appear only while maximized.
        /// </summary>
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            if (currentWinState == UIWindowState.Normal)
            {
                ChkShowImagePriview.Visibility = Visibility.Visible;
                WindowState = WindowState.Maximized;
                currentWinState = UIWindowState.Maximized;
                btnMaximize.Visibility = Visibility.Hidden;
                btnRestoreDown.Visibility = Visibility.Visible;
                wrpStep3.Visibility = Visibility.Visible;
            }
            else
            {
                WindowState = WindowState.Normal;
                ChkShowImagePriview.Visibility = Visibility.Collapsed;
                currentWinState = UIWindowState.Normal;
                btnRestoreDown.Visibility = Visibility.Hidden;
                btnMaximize.Visibility = Visibility.Visible;
                wrpStep3.Visibility = Visibility.Hidden;
            }

            // The tab control is resized from the modal presenter's current size after the state
            // change: 2 narrower and 28 shorter.
            tabMain.Width = modalPresenter.ActualWidth - 2;
            tabMain.Height = modalPresenter.ActualHeight - 28;
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole process at once with exit code 0.
            Environment.Exit(0);
        }

        /// <summary>
        /// Only a running scan triggers the question. Answering No cancels the close; otherwise the
        /// scan is stopped and the window closes.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_computing == true)
            {
                if (CustomMessageBox.Show("Do you want to quit the scan?", "Clone Files Checker", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    e.Cancel = true;
                    return;
                }
                if (Tools != null && Tools.IsSelected)
                {
                    IsCloudScanStoped = true;
                }
                else
                {
                    _finder.Stop();
                }
            }

        }

        #endregion
        #region EventsHandler

        /// <summary>
        /// Stop handler for the drive scan. It clears the computing flag and raises EndComputing
        /// with -1 when a handler is attached.
        /// </summary>
        void DriveManager_HasStopped(object sender, EventArgs e)
        {
            _computing = false;
            if (EndComputing != null)
            {
                EndComputing(-1);
            }
        }
        /// <summary>
        /// Stop handler for the local finder. Before signalling, it resets controls with
        /// DisableUI(false), which keeps the existing results.
        /// </summary>
        private void _finder_HasStopped()
        {
            DisableUI(false);
            _computing = false;
            if (EndComputing != null)
            {
                EndComputing(-1);
            }
        }
        #endregion

        /// <summary>
        /// Enables controls only; it never disables any. Scan controls need at least one included
        /// directory. Result controls need at least one listed file.
        /// </summary>
        private void EnableUI()
        {
            // With preview turned on, the side panel is shown and the list grid's second column is
            // set to 200 wide.
            if (ChkShowImagePriview.IsChecked.Value && grdListview != null)
            {
                dpanel.Visibility = Visibility.Visible;
                grdListview.ColumnDefinitions[1].Width = new GridLength(200);
            }

            if (lstIncludeDir.Items.Count >= 1)
            {
                btnScan.IsEnabled = true;
                btnRemIncludeDir.IsEnabled = true;
            }
            if (lvFiles.Items.Count > 0)
            {
                btnQuickfix.IsEnabled = true;
                btnExport.IsEnabled = true;
                btnClearResult.IsEnabled = true;
                lvFiles.IsEnabled = true;

                // The processing button is enabled only when at least one listed duplicate is
                // checked.
                if (lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.Checked == true).Count() > 0)
                    btnSelectProcessing.IsEnabled = true;
                btnSelectionOption.IsEnabled = true;
            }
        }
        /// <summary>
        /// Always locks the file list and clears the all-files filter. Passing true also clears the
        /// results, hides the preview panels and zeroes every counter. Passing false leaves the
        /// results on screen.
        /// </summary>
        private void DisableUI(bool isEnabled)
        {
            lvFiles.IsEnabled = false;
            btnAllFileFilter.IsChecked = new bool?(false);
            // With no directory left to scan, the remove, quick-fix and export buttons are also
            // turned off.
            if (lstIncludeDir.Items.Count < 1)
            {
                btnRemIncludeDir.IsEnabled = false;
                btnQuickfix.IsEnabled = false;
                btnExport.IsEnabled = false;
            }

            if (isEnabled)
            {
                ResetMediaElement();
                pnlMedia.Visibility = Visibility.Collapsed;
                pnlOther.Visibility = Visibility.Collapsed;
                pnlImage.Visibility = Visibility.Collapsed;

                if (lstCollection != null)
                    lstCollection.Clear();
                btnClearResult.IsEnabled = false;

                btnSelectProcessing.IsEnabled = false;
                btnSelectionOption.IsEnabled = false;

                lblDuplicateCount.Text = "0";
                lblGroupCount.Text = "0";
                lblWastedMemCount.Text = "0";

                txtAllFileCount.Text = "0";
                txtArcheiveCount.Text = "0";
                txtDocCount.Text = "0";
                txtImagesCount.Text = "0";
                txtMusicCount.Text = "0";
                txtVideoCount.Text = "0";
            }
        }

        /// <summary>
        /// Copies the window and stored settings into _finder before a normal scan. It returns
        /// false and shows an error on the first invalid input; settings already copied stay
        /// applied. The include list is cleared first, so repeated calls never accumulate
        /// directories.
        /// </summary>
        private bool ApplySettings()
        {
            _finder.IncludedDirectories.Clear();

            foreach (ListBoxItem Item in this.lstIncludeDir.Items)
            {
                // UNC entries must name more than the server. "\\server" parses to a single "/"
                // segment and is rejected. "\\server\share" has two segments and is accepted.
                if (Functions.PathIsUNC(Item.Content.ToString()))
                {
                    Uri u = new Uri(Item.Content.ToString());
                    if (u.Segments.Length == 1 || u.PathAndQuery.Equals("/"))
                    {
                        CustomMessageBox.Show("Please select valid UNC Path", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                // Only entries for which Functions.ISPathParentExist returns false are added to
                // the scan.
                if (!Functions.ISPathParentExist(lstIncludeDir, Item.Content.ToString()))
                {
                    // A library file is XML. Each simpleLocation's url is read, and only urls
                    // containing "knownfolder" are used. The braced GUID is stripped out and
                    // resolved with SHGetKnownFolderPath. The unmanaged string is copied and then
                    // freed with FreeCoTaskMem.
                    if (Item.Content.ToString().Contains(".library-ms"))
                    {
                        IntPtr pathPointer = new IntPtr();
                        using (var searchReader = XmlReader.Create(Item.Content.ToString()))
                        {
                            while (searchReader.ReadToFollowing("simpleLocation"))
                            {
                                searchReader.ReadToFollowing("url");
                                string path = searchReader.ReadElementContentAsString();
                                if (path.Contains("knownfolder"))
                                {
                                    path = path.Replace("knownfolder:{", "");
                                    path = path.Replace("}", "");
                                    SHGetKnownFolderPath(new Guid(path), 0, IntPtr.Zero, ref pathPointer);
                                    path = Marshal.PtrToStringUni(pathPointer);
                                    Marshal.FreeCoTaskMem(pathPointer);
                                    _finder.IncludedDirectories.Add(path);
                                }
                            }
                        }
                    }
                    else
                    {
                        _finder.IncludedDirectories.Add(Item.Content.ToString());
                    }
                }
            }

            // Counts the resolved directories rather than list items, so a library with no
            // known-folder locations still counts as empty.
            if (_finder.IncludedDirectories.Count == 0)
            {
                CustomMessageBox.Show("Please add a Drive/Folder to scan.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            //First Add the Default Excluded Directories.
            _finder.ExcludedDirectories.Clear();
            if (AppSettings.Settings.Default.ExcludedPath != null)
            {
                foreach (string strExclude in AppSettings.Settings.Default.ExcludedPath)
                {
                    // Excluded paths are stored in upper case. Settings defaults come first, then
                    // the user's list.
                    _finder.ExcludedDirectories.Add(strExclude.ToUpper());
                }
            }
            //Next add the user defined Disabled Directories
            foreach (ListBoxItem Item in this.lstExcludeDir.Items)
            {
                _finder.ExcludedDirectories.Add(Item.Content.ToString().ToUpper());
            }
            FileEnumerator DriveScanner = _finder.FileEnumerator;
            // A size limit counts only when its checkbox is both checked and enabled.
            DriveScanner.ExcludeByMaxSize = chkIgnoreMaxSize.IsChecked.Value && chkIgnoreMaxSize.IsEnabled;
            if (DriveScanner.ExcludeByMaxSize)
            {
                // The number and unit are joined with a space before parsing. For example, "10"
                // and "MB" become "10 MB".
                DriveScanner.EMaxSize = Misc.GetSizeFromFormatedSize(txtIgnoreMaxSize.Text + " " + cmbIgnoreMaxSizeUnit.Text);
            }

            DriveScanner.ExcludeByMinSize = chkIgnoreMinSize.IsChecked.Value && chkIgnoreMinSize.IsEnabled;
            if (DriveScanner.ExcludeByMinSize)
            {
                DriveScanner.EMinSize = Misc.GetSizeFromFormatedSize(txtIgnoreMinSize.Text + " " + cmbIgnoreMinSizeUnit.Text);
            }
            // Checked only when both limits are active. Equal limits are accepted; a minimum above
            // the maximum stops the scan.
            if ((DriveScanner.ExcludeByMaxSize && DriveScanner.ExcludeByMinSize) && DriveScanner.EMinSize > DriveScanner.EMaxSize)
            {
                CustomMessageBox.Show("Maximum file size should be greater than minimum file size", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            DriveScanner.IgnoreHiddenFiles = AppSettings.Settings.Default.SkipHiddenObject;
            DriveScanner.IgnoreRecycleBin = AppSettings.Settings.Default.DoNotScanRecycleBin;
            DriveScanner.IgnoreSystemFile = AppSettings.Settings.Default.SkipSystemFiles;
            DriveScanner.IgnoreSystemFolder = AppSettings.Settings.Default.SkipSystemFolders;
            DriveScanner.IgnoreTempFiles = AppSettings.Settings.Default.SkipTempFiles;
            DriveScanner.IgnoreZeroBytes = AppSettings.Settings.Default.IgnoreZeroBytes;

            _finder.HashAlgo = GetHashAlgoFromSettings();
            // Checking "include all types" turns extension filtering off. Otherwise the include
            // list is rebuilt from the checked categories.
            _finder.FileEnumerator.IncludeByFileExtension = !chkIncludeAllType.IsChecked.Value;

            if (_finder.FileEnumerator.IncludeByFileExtension)
            {
                _finder.FileEnumerator.IncludedExtensions.Clear();
                // Each category setting is upper-cased and split on ';'. For example, "mp3;wav"
                // adds "MP3" and "WAV".
                if (chkArchieves.IsChecked.Value == true)
                    foreach (string arcExtn in AppSettings.Settings.Default.extArchives.ToUpper().Split(';')) { _finder.FileEnumerator.IncludedExtensions.Add(arcExtn); }
                if (chkPictures.IsChecked.Value == true)
                    foreach (string imgExtn in AppSettings.Settings.Default.extImages.ToUpper().Split(';')) { _finder.FileEnumerator.IncludedExtensions.Add(imgExtn); }
                if (chkMusic.IsChecked.Value == true)
                    foreach (string musicExtn in AppSettings.Settings.Default.extMusic.ToUpper().Split(';')) { _finder.FileEnumerator.IncludedExtensions.Add(musicExtn); }
                if (chkVideo.IsChecked.Value == true)
                    foreach (string videoExtn in AppSettings.Settings.Default.extVideos.ToUpper().Split(';')) { _finder.FileEnumerator.IncludedExtensions.Add(videoExtn); }
                if (chkDocument.IsChecked.Value == true)
                    foreach (string docExtn in AppSettings.Settings.Default.extDocument.ToUpper().Split(';')) { _finder.FileEnumerator.IncludedExtensions.Add(docExtn); }
            }

            // When temp files are skipped, the excluded-extension list is replaced by the two temp
            // patterns. When they are not skipped, the list is left as it was.
            if (DriveScanner.IgnoreTempFiles)
            {
                _finder.FileEnumerator.ExcludedExtensions.Clear();
                _finder.FileEnumerator.ExcludedExtensions.Add("*.tmp");
                _finder.FileEnumerator.ExcludedExtensions.Add("*.temp");
            }
            return true;
        }
        /// <summary>
        /// Music-mode version of ApplySettings. It uses the same directory, exclusion, size and
        /// hash steps. File types are fixed to the music list, and the chosen tag comparisons are
        /// copied into _finder.
        /// </summary>
        private bool ApplyMusicModeSettings()
        {
            _finder.IncludedDirectories.Clear();
            foreach (ListBoxItem Item in this.lstIncludeDir.Items)
            {
                if (Functions.PathIsUNC(Item.Content.ToString()))
                {
                    Uri u = new Uri(Item.Content.ToString());
                    if (u.Segments.Length == 1 || u.PathAndQuery.Equals("/"))
                    {
                        CustomMessageBox.Show("Please select valid UNC Path", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                }
                if (!Functions.ISPathParentExist(lstIncludeDir, Item.Content.ToString()))
                {
                    if (Item.Content.ToString().Contains(".library-ms"))
                    {
                        IntPtr pathPointer = new IntPtr();
                        using (var searchReader = XmlReader.Create(Item.Content.ToString()))
                        {
                            while (searchReader.ReadToFollowing("simpleLocation"))
                            {
                                searchReader.ReadToFollowing("url");
                                string path = searchReader.ReadElementContentAsString();
                                if (path.Contains("knownfolder"))
                                {
                                    path = path.Replace("knownfolder:{", "");
                                    path = path.Replace("}", "");
                                    SHGetKnownFolderPath(new Guid(path), 0, IntPtr.Zero, ref pathPointer);
                                    path = Marshal.PtrToStringUni(pathPointer);
                                    Marshal.FreeCoTaskMem(pathPointer);
                                    _finder.IncludedDirectories.Add(path);
                                }
                            }
                        }
                    }
                    else
                    {
                        _finder.IncludedDirectories.Add(Item.Content.ToString());
                    }
                }
            }
            // The empty-directory check applies only when FileScanMode is 1. In any other mode, an
            // empty include list passes.
            if (FileScanMode == 1 && _finder.IncludedDirectories.Count == 0)
            {
                CustomMessageBox.Show("Please add a folder/drive to scan", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            //First Add the Default Excluded Directories.
            _finder.ExcludedDirectories.Clear();
            if (AppSettings.Settings.Default.ExcludedPath != null)
            {
                foreach (string strExclude in AppSettings.Settings.Default.ExcludedPath)
                {
                    _finder.ExcludedDirectories.Add(strExclude.ToUpper());
                }
            }
            //Next add the user defined Disabled Directories
            foreach (ListBoxItem Item in this.lstExcludeDir.Items)
            {
                _finder.ExcludedDirectories.Add(Item.Content.ToString().ToUpper());
            }
            FileEnumerator DriveScanner = _finder.FileEnumerator;
            DriveScanner.ExcludeByMaxSize = chkIgnoreMaxSize.IsChecked.Value && chkIgnoreMaxSize.IsEnabled;
            if (DriveScanner.ExcludeByMaxSize)
            {
                DriveScanner.EMaxSize = Misc.GetSizeFromFormatedSize(txtIgnoreMaxSize.Text + " " + cmbIgnoreMaxSizeUnit.Text);
            }

            DriveScanner.ExcludeByMinSize = chkIgnoreMinSize.IsChecked.Value && chkIgnoreMinSize.IsEnabled;
            if (DriveScanner.ExcludeByMinSize)
            {
                DriveScanner.EMinSize = Misc.GetSizeFromFormatedSize(txtIgnoreMinSize.Text + " " + cmbIgnoreMinSizeUnit.Text);
            }
            if ((DriveScanner.ExcludeByMaxSize && DriveScanner.ExcludeByMinSize) && DriveScanner.EMinSize > DriveScanner.EMaxSize)
            {
                CustomMessageBox.Show("Maximum file size should be greater than minimum file size", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            DriveScanner.IgnoreHiddenFiles = AppSettings.Settings.Default.SkipHiddenObject;
            DriveScanner.IgnoreRecycleBin = AppSettings.Settings.Default.DoNotScanRecycleBin;
            DriveScanner.IgnoreSystemFile = AppSettings.Settings.Default.SkipSystemFiles;
            DriveScanner.IgnoreSystemFolder = AppSettings.Settings.Default.SkipSystemFolders;
            DriveScanner.IgnoreTempFiles = AppSettings.Settings.Default.SkipTempFiles;
            DriveScanner.IgnoreZeroBytes = AppSettings.Settings.Default.IgnoreZeroBytes;

            _finder.HashAlgo = GetHashAlgoFromSettings();
            // Music mode always filters by extension and scans only the music list.
            _finder.FileEnumerator.IncludeByFileExtension = true;
            _finder.FileEnumerator.IncludedExtensions.Clear();
            foreach (string musicExtn in AppSettings.Settings.Default.extMusic.ToUpper().Split(';')) { _finder.FileEnumerator.IncludedExtensions.Add(musicExtn); }

            if (DriveScanner.IgnoreTempFiles)
            {
                _finder.FileEnumerator.ExcludedExtensions.Clear();
                _finder.FileEnumerator.ExcludedExtensions.Add("*.tmp");
                _finder.FileEnumerator.ExcludedExtensions.Add("*.temp");
            }
            // Each checkbox selects one property the finder compares when matching music files.
            _finder.IsTitleCompare = chkTitle.IsChecked.Value;
            _finder.IsAlbumCompare = chkAlbum.IsChecked.Value;
            _finder.IsTrackCompare = chkTrack.IsChecked.Value;
            _finder.IsArtistCompare = chkArtist.IsChecked.Value;
            _finder.IsDurationCompare = chkDuration.IsChecked.Value;
            _finder.IsBitRateCompare = chkBitRate.IsChecked.Value;
            _finder.IsContentCompare = chkContent.IsChecked.Value;
            return true;
        }
        /// <summary>
        /// Maps the stored SearchMethod to a hash choice: 0 gives very quick, 1 quick and 2 long.
        /// Any other value keeps the very-quick default.
        /// </summary>
        private YADFR.Enums.EHashAlgorithm GetHashAlgoFromSettings()
        {
            YADFR.Enums.EHashAlgorithm CurrentHashAlgo = YADFR.Enums.EHashAlgorithm.AUDIO_HASH_VERY_QUICK;

            if (AppSettings.Settings.Default.SearchMethod == 0)
            {
                CurrentHashAlgo = YADFR.Enums.EHashAlgorithm.AUDIO_HASH_VERY_QUICK;
            }
            if (AppSettings.Settings.Default.SearchMethod == 1)
            {
                CurrentHashAlgo = YADFR.Enums.EHashAlgorithm.AUDIO_HASH_QUICK;
            }
            if (AppSettings.Settings.Default.SearchMethod == 2)
            {
                CurrentHashAlgo = YADFR.Enums.EHashAlgorithm.AUDIO_HASH_LONG;
            }

            return CurrentHashAlgo;
        }
    }
}
