/*
 * Drives the duplicate-list preview pane, the media player controls, the per-mode scan-folder
 * setup, and the music tag options, and clears saved scan records. Selecting or clicking a row
 * sends the selected item to LoadPerview, which shows exactly one of three panels: media, image or
 * icon. The mode loaders reset lstIncludeDir and set which folder-editing buttons may be used.
 * Each music checkbox writes straight back to Settings.Default and saves at once. Record deletion
 * runs on a BackgroundWorker and resets the history labels only when it succeeds.
 */
using DuplicateFinder.AppSettings;
using DuplicateFinder.Core;
using DuplicateFinder.Extension;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace DuplicateFinder
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Deletes every subfolder of Functions.APPDATAPATH after the user confirms, then blanks
        /// the scan summary on screen.
        /// </summary>
        private void btnDeleteAllTran_Click(object sender, RoutedEventArgs e)
        {
            // Returns without prompting when the data folder is missing or holds no subfolders, so
            // the user is never asked to delete nothing. This check sits outside the try, so an
            // exception here is not caught by the handler below.
            if (!Directory.Exists(Functions.APPDATAPATH) || !Directory.GetDirectories(Functions.APPDATAPATH).Any())
            {
                return;
            }
            try
            {
                if (CustomMessageBox.Show("Do you want to delete all the scan records (including their backups). Proceed?", "Clone Files Checker", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    using (BackgroundWorker backgroundWorker = new BackgroundWorker())
                    {
                        // Runs on a worker thread. An exception thrown by Directory.Delete stops
                        // the loop and reaches RunWorkerCompleted as c.Error instead of the catch
                        // block below, so the folders deleted before the failure stay deleted.
                        backgroundWorker.DoWork += delegate (object s, DoWorkEventArgs d)
                        {
                            ShowProgress();
                            foreach (string directory in Directory.GetDirectories(Functions.APPDATAPATH))
                            {
                                // The true argument removes each folder with all its files and
                                // subfolders, including the backups kept inside it.
                                Directory.Delete(directory, true);
                            }
                            HideProgress();
                        };
                        // BackgroundWorker raises this on the thread that called RunWorkerAsync,
                        // here the UI thread, which is why it may set the text blocks and buttons
                        // directly.
                        backgroundWorker.RunWorkerCompleted += delegate (object s, RunWorkerCompletedEventArgs c)
                        {
                            if (c.Error != null)
                            {
                                // On failure it hides progress, brings the window back from
                                // minimized so the error box can be seen, and returns. The labels
                                // and lstTransactions are left untouched because some records may
                                // still exist.
                                HideProgress();
                                SetFormActive();
                                CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                                return;
                            }
                            if (lstTransactions != null)
                            {
                                // Drops the in-memory record list after the files are gone, so
                                // nothing on screen refers to deleted records.
                                lstTransactions.Clear();
                                lstTransactions = null;
                            }
                            // Every summary, per-category count and deleted-files label is reset
                            // to "N/A" as one set, so no value from a removed scan stays visible.
                            txtScanDateLabel.Text = "N/A";
                            txtScanTTakenLabel.Text = "N/A";
                            txtScanTotalDupLabel.Text = "N/A";
                            txtScanWastedMemLabel.Text = "N/A";
                            txtScanOriginalFiLabel.Text = "N/A";
                            txtScanActionLabel.Text = "N/A";
                            txtHistDocCount.Text = "N/A";
                            txtHistMusCount.Text = "N/A";
                            txtHistArcCount.Text = "N/A";
                            txtHistVideCount.Text = "N/A";
                            txtHistPicCount.Text = "N/A";
                            txtHistOtherCount.Text = "N/A";
                            txtScanBSizeLabel.Text = "N/A";
                            txtDeletedfilesSize.Text = "N/A";
                            txtDeletedfilesCount.Text = "N/A";
                            // Restore is disabled because no backups remain to restore from.
                            btnRestore.IsEnabled = false;
                        };
                        backgroundWorker.RunWorkerAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for exceptions thrown on the UI thread in this handler, such as from the
                // message box or from starting the worker.
                SetFormActive();
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Opens the preview column at a fixed width of 200 and fills it at once from the current
        /// selection, so the user does not need to click again.
        /// </summary>
        private void ChkShowImagePriview_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can fire while the XAML is still loading, before grdListview is assigned.
            // The null check skips the layout change in that case.
            if (grdListview != null)
            {
                dpanel.Visibility = Visibility.Visible;
                grdListview.ColumnDefinitions[1].Width = new GridLength(200.0);
                // A null SelectedItem is allowed here, because LoadPerview then collapses all
                // three panels.
                LoadPerview((DuplicateFilesList)lvFiles.SelectedItem);
            }
        }

        /// <summary>
        /// Puts back the normal heights of row 1 (30) and row 2 (180) that ChkfullPriview_Checked
        /// shrank.
        /// </summary>
        private void ChkfullPriview_Unchecked(object sender, RoutedEventArgs e)
        {
            if (grdMainview != null)
            {
                grdMainview.RowDefinitions[1].Height = new GridLength(30.0);
                grdMainview.RowDefinitions[2].Height = new GridLength(180.0);
            }
        }

        /// <summary>
        /// Shrinks row 1 to 5 and row 2 to 0, which hides the 180-high row and leaves its space to
        /// the other rows.
        /// </summary>
        private void ChkfullPriview_Checked(object sender, RoutedEventArgs e)
        {
            if (grdMainview != null)
            {
                grdMainview.RowDefinitions[1].Height = new GridLength(5.0);
                grdMainview.RowDefinitions[2].Height = new GridLength(0.0);
            }
        }

        /// <summary>
        /// Stops playback and clears Source before hiding the panel, so audio does not keep playing
        /// from a hidden player. Width 0 then collapses the preview column that the Checked handler
        /// set to 200.
        /// </summary>
        private void ChkShowImagePriview_Unchecked(object sender, RoutedEventArgs e)
        {
            if (grdListview != null)
            {
                McMediaElement.Stop();
                McMediaElement.Source = null;
                dpanel.Visibility = Visibility.Hidden;
                grdListview.ColumnDefinitions[1].Width = new GridLength(0.0);
            }
        }

        /// <summary>
        /// Chooses the preview panel from the item's FileType and fills it. A null item collapses
        /// all three panels. A group row, or an item shown while preview is off, changes nothing.
        /// </summary>
        private void LoadPerview(DuplicateFilesList item)
        {
            if (item != null)
            {
                if (!item.IsGroup)
                {
                    // IsChecked.Value throws if the checkbox is ever in its null (third) state, so
                    // the checkbox must stay two-state.
                    if (ChkShowImagePriview.IsChecked.Value)
                    {
                        // Music and video share the media panel. Setting Source and then calling
                        // Stop loads the file at its start without playing it, so playback begins
                        // only when the play control is clicked.
                        if (item.FileType == FileGroup.MUSIC || item.FileType == FileGroup.VIDEO)
                        {
                            pnlOther.Visibility = Visibility.Collapsed;
                            pnlImage.Visibility = Visibility.Collapsed;
                            pnlMedia.Visibility = Visibility.Visible;
                            if (item.IsActionEnable)
                            {
                                pnlMedia.IsEnabled = true;
                                McMediaElement.Source = new Uri(item.FilePath);
                                McMediaElement.Stop();
                                return;
                            }
                            // Items whose IsActionEnable is false get an empty player and a
                            // disabled panel, so their file is never opened.
                            McMediaElement.Source = null;
                            pnlMedia.IsEnabled = false;
                            return;
                        }
                        if (item.FileType == FileGroup.IMAGES)
                        {
                            pnlMedia.Visibility = Visibility.Collapsed;
                            pnlOther.Visibility = Visibility.Collapsed;
                            pnlImage.Visibility = Visibility.Visible;
                            txtPerviewImageName.Text = item.Name;
                            if (item.IsActionEnable)
                            {
                                pnlImage.IsEnabled = true;
                                try
                                {
                                    // The file is opened read-only, and the image is decoded from
                                    // that stream rather than from a path.
                                    using (FileStream stream = new FileStream(item.FilePath, FileMode.Open, FileAccess.Read))
                                    {
                                        BitmapImage bitmapImage = new BitmapImage();
                                        bitmapImage.BeginInit();
                                        // OnLoad makes EndInit read and decode the whole file
                                        // while the stream is open, so the using block can close
                                        // it and the file is not held open. Freeze then makes the
                                        // bitmap read-only.
                                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                                        bitmapImage.StreamSource = stream;
                                        bitmapImage.EndInit();
                                        bitmapImage.Freeze();
                                        perviewImageType.Source = bitmapImage;
                                    }
                                    return;
                                }
                                catch (Exception)
                                {
                                    // If the file cannot be opened or decoded, the image control
                                    // is cleared so no earlier picture shows under this name.
                                    perviewImageType.Source = null;
                                    return;
                                }
                                finally
                                {
                                    GC.Collect();
                                }
                            }
                            // Items whose IsActionEnable is false are not read from disk. Only the
                            // panel is disabled, while the name set above still shows.
                            pnlImage.IsEnabled = false;
                        }
                        else
                        {
                            // Every other file type shows the file's large icon and its name. This
                            // branch does not check IsActionEnable.
                            pnlMedia.Visibility = Visibility.Collapsed;
                            pnlImage.Visibility = Visibility.Collapsed;
                            pnlOther.Visibility = Visibility.Visible;
                            txtPerviewName.Text = item.Name;
                            try
                            {
                                // Any failure getting the icon is swallowed, so perviewImage keeps
                                // whatever icon it showed before.
                                perviewImage.Source = FileIcons.GetLargeIcon(item.FilePath);
                            }
                            catch (Exception)
                            {
                            }
                            finally
                            {
                                GC.Collect();
                            }
                        }
                    }
                }
            }
            else
            {
                pnlMedia.Visibility = Visibility.Collapsed;
                pnlImage.Visibility = Visibility.Collapsed;
                pnlOther.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Reads whatever the ListView holds as selected when the press arrives and refreshes the
        /// preview from it. This also covers a click on a row that is already selected, where
        /// SelectionChanged does not fire.
        /// </summary>
        private void ListViewItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DuplicateFilesList item = (DuplicateFilesList)(sender as ListView).SelectedItem;
            LoadPerview(item);
        }

        /// <summary>
        /// Volume and speed are reset to 0.7 and normal speed on every play, so each playback
        /// starts from the same settings.
        /// </summary>
        public void OnMouseDownPlayMedia(object sender, MouseButtonEventArgs args)
        {
            McMediaElement.Play();
            InitializePropertyValues();
        }

        public void OnMouseDownPauseMedia(object sender, MouseButtonEventArgs args)
        {
            McMediaElement.Pause();
        }

        public void OnMouseDownStopMedia(object sender, MouseButtonEventArgs args)
        {
            McMediaElement.Stop();
        }

        private void InitializePropertyValues()
        {
            McMediaElement.Volume = 0.7;
            McMediaElement.SpeedRatio = 1.0;
        }

        /// <summary>
        /// Stopping at the end puts the position back at the start, so the next Play begins from
        /// the top of the file.
        /// </summary>
        public void Element_MediaEnded(object sender, EventArgs e)
        {
            McMediaElement.Stop();
        }

        public void Element_MediaOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When the player cannot open a file, the preview falls back to the icon view for the
        /// current selection, the same way LoadPerview shows types it does not play.
        /// </summary>
        private void Media_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            ResetMediaElement();
            DuplicateFilesList duplicateFilesList = (DuplicateFilesList)lvFiles.SelectedItem;
            if (duplicateFilesList != null)
            {
                pnlMedia.Visibility = Visibility.Collapsed;
                pnlImage.Visibility = Visibility.Collapsed;
                pnlOther.Visibility = Visibility.Visible;
                txtPerviewName.Text = duplicateFilesList.Name;
                try
                {
                    // Icon errors are ignored here as in LoadPerview, leaving the earlier icon in
                    // place.
                    perviewImage.Source = FileIcons.GetLargeIcon(duplicateFilesList.FilePath);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Once the ListView has built its row containers, keyboard focus moves to the selected
        /// row, so arrow keys continue from the selection.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            if (lvFiles.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                int selectedIndex = lvFiles.SelectedIndex;
                if (selectedIndex >= 0)
                {
                    // ContainerFromIndex returns null when the selected row has no container, for
                    // example when it has been virtualized off screen. In that case focus is left
                    // where it was.
                    System.Windows.Controls.ListViewItem listViewItem = lvFiles.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as System.Windows.Controls.ListViewItem;
                    if (listViewItem != null)
                    {
                        listViewItem.Focus();
                    }
                }
            }
        }

        private void lvFiles_PreviewKeyDown(object sender, KeyEventArgs e)
        {
        }

        private void lvFiles_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            DuplicateFilesList item = (DuplicateFilesList)(sender as System.Windows.Controls.ListView).SelectedItem;
            LoadPerview(item);
        }

        /// <summary>
        /// Restores a minimized window to normal, so a message box shown next is not hidden behind
        /// the taskbar.
        /// </summary>
        private void SetFormActive()
        {
            if (WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// In plain file mode the include list starts empty and every add and remove button is
        /// enabled. lstExcludeDir keeps its entries.
        /// </summary>
        private void LoadFileModeUI()
        {
            if (lstIncludeDir.Items.Count > 0)
            {
                lstIncludeDir.Items.Clear();
            }
            // btnRemoveDeadLink is collapsed here, and LoadMusicModeUI does not change its
            // visibility.
            btnRemoveDeadLink.Visibility = Visibility.Collapsed;
            btnAddExcludeDir.IsEnabled = true;
            btnAddIncludeDir.IsEnabled = true;
            btnRemExcludeDir.IsEnabled = true;
            btnRemIncludeDir.IsEnabled = true;
        }

        /// <summary>
        /// In this mode the include list holds exactly one entry, the library path, and all four
        /// add and remove buttons are disabled, so that entry cannot be changed and no exclusions
        /// can be added.
        /// </summary>
        private void LoadItuneModeUI()
        {
            if (lstIncludeDir.Items.Count > 0)
            {
                lstIncludeDir.Items.Clear();
            }
            ListBoxItem listBoxItem = new ListBoxItem();
            // The path is looked up through Functions.GetItunesLibPath only while ItuneFilePath is
            // null or empty. After that the cached value is reused every time this mode is loaded.
            if (string.IsNullOrEmpty(ItuneFilePath))
            {
                ItuneFilePath = Functions.GetItunesLibPath();
            }
            listBoxItem.Content = ItuneFilePath;
            lstIncludeDir.Items.Add(listBoxItem);
            // Exclusions are cleared because this mode offers no way to edit them.
            if (lstExcludeDir.Items.Count > 0)
            {
                lstExcludeDir.Items.Clear();
            }
            chkContent.IsEnabled = true;
            btnAddExcludeDir.IsEnabled = false;
            btnAddIncludeDir.IsEnabled = false;
            btnRemExcludeDir.IsEnabled = false;
            btnRemIncludeDir.IsEnabled = false;
        }

        /// <summary>
        /// Like file mode, but chkContent is enabled as well. Existing exclusions are kept.
        /// </summary>
        private void LoadMusicModeUI()
        {
            if (lstIncludeDir.Items.Count > 0)
            {
                lstIncludeDir.Items.Clear();
            }
            chkContent.IsEnabled = true;
            btnAddExcludeDir.IsEnabled = true;
            btnAddIncludeDir.IsEnabled = true;
            btnRemExcludeDir.IsEnabled = true;
            btnRemIncludeDir.IsEnabled = true;
        }

        private void infoDialogue_InfoDialogueActionEventHandler(object sender, RoutedEventArgs e)
        {
            modalPresenter.HideModalContent();
        }

        /// <summary>
        /// Copies the saved tag choices onto the checkboxes. A box whose state actually changes
        /// raises its Checked or Unchecked handler, which writes the same value back and saves it.
        /// </summary>
        private void LoadDefaultMusicOptions()
        {
            chkTitle.IsChecked = Settings.Default.IncludeTitleTag;
            chkArtist.IsChecked = Settings.Default.IncludeArtistTag;
            chkAlbum.IsChecked = Settings.Default.IncludeAlbumTag;
            chkTrack.IsChecked = Settings.Default.IncludeTrackTag;
            chkDuration.IsChecked = Settings.Default.IncludeDurationTag;
            chkBitRate.IsChecked = Settings.Default.IncludeBitRateTag;
            chkContent.IsChecked = Settings.Default.IncludeContentTag;
        }

        /// <summary>
        /// Each Checked and Unchecked pair has the same body. Reading IsChecked.Value lets one body
        /// serve both events. Save runs on every toggle, so a choice persists even if the app
        /// closes without any other save.
        /// </summary>
        private void chkTitle_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeTitleTag = chkTitle.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkTitle_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeTitleTag = chkTitle.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkArtist_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeArtistTag = chkArtist.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkArtist_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeArtistTag = chkArtist.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkAlbum_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeAlbumTag = chkAlbum.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkAlbum_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeAlbumTag = chkAlbum.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkTrack_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeTrackTag = chkTrack.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkTrack_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeTrackTag = chkTrack.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkDuration_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeDurationTag = chkDuration.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkDuration_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeDurationTag = chkDuration.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkBitRate_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeBitRateTag = chkBitRate.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkBitRate_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeBitRateTag = chkBitRate.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkContent_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeContentTag = chkContent.IsChecked.Value;
            Settings.Default.Save();
        }

        private void chkContent_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.IncludeContentTag = chkContent.IsChecked.Value;
            Settings.Default.Save();
        }

        private void btnCloseItunes_Click(object sender, RoutedEventArgs e)
        {
            modalPresenter.HideModalContent();
        }

        /// <summary>
        /// Each open replaces the modal content with a new ItunesTrackView. Both its close button
        /// and its cancel event hide the modal, so either way of leaving it dismisses the overlay.
        /// </summary>
        private void btnRemoveDeadLink_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            pnlModelContent.Children.Clear();
            UserControls.ItunesTrackView trackView = new UserControls.ItunesTrackView();
            trackView.btnClose.Click += btnCloseItunes_Click;
            trackView.CancelActionEventHandler += btnCloseItunes_Click;
            pnlModelContent.Children.Add(trackView);
            modalPresenter.ShowModalContent();
        }

        /// <summary>
        /// The cleaner executable must sit in the same folder as the running assembly. If it is not
        /// there, the click does nothing and shows no message.
        /// </summary>
        private void btnRemoveEmptyFolder_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            string cleanerPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\CleanEmptyFolders.exe";
            if (File.Exists(cleanerPath))
            {
                LaunchProcess.LaunchFile(cleanerPath, isQuotedRequired: false);
            }
        }

        /// <summary>
        /// Downloads an image from link into pImage and puts name into txt. Any failure falls back
        /// to defImage. GetResponse runs synchronously, so the calling thread waits until the
        /// server answers.
        /// </summary>
        private void getDynamicBitmap(TextBlock txt, Image pImage, BitmapImage defImage, string link, string name)
        {
            BitmapImage bitmapImage = new BitmapImage();
            try
            {
                // OnLoad reads the whole stream in EndInit, so the response can be closed after it.
                using (HttpWebResponse httpWebResponse = (HttpWebRequest.Create(link) as HttpWebRequest).GetResponse() as HttpWebResponse)
                {
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = httpWebResponse.GetResponseStream();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.EndInit();
                }
                pImage.Source = bitmapImage;
                // Because the stream was fully read with OnLoad, IsDownloading is normally false.
                // The event hookup handles the other case by showing a loading text until the
                // download either completes or fails.
                if (bitmapImage.IsDownloading)
                {
                    txt.Text = "loading....";
                    bitmapImage.DownloadCompleted += delegate (object o, EventArgs e)
                    {
                        txt.Text = name;
                    };
                    bitmapImage.DownloadFailed += delegate
                    {
                        txt.Text = name;
                        pImage.Source = defImage;
                    };
                }
                else
                {
                    txt.Text = name;
                }
            }
            catch (Exception)
            {
                // An exception from creating the request, receiving the response or decoding the
                // image leaves the default picture showing, with the normal name text.
                pImage.Source = defImage;
                txt.Text = name;
            }
        }

        private void ListViewCloudItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DuplicateFilesList item = (DuplicateFilesList)(sender as System.Windows.Controls.ListView).SelectedItem;
        }

        /// <summary>
        /// The link's URI is passed to Process.Start, which opens it with the system's default
        /// handler for that kind of address.
        /// </summary>
        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// Opens the fixed service address. If the launch fails, the exception is ignored and
        /// nothing is shown.
        /// </summary>
        private void cfclink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo("https://www.cloudservice.example/"));
            }
            catch (Exception)
            {
            }
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            // A non-empty PurchasePath setting replaces the built-in purchase address.
            if (string.IsNullOrEmpty(Settings.Default.PurchasePath))
            {
                Process.Start(new ProcessStartInfo("https://www.productsite.example/register.html"));
            }
            else
            {
                Process.Start(new ProcessStartInfo(Settings.Default.PurchasePath));
            }
        }

        /// <summary>
        /// Switches the cloud tab between its registered and trial texts. Passing either
        /// registration check counts as registered.
        /// </summary>
        private void SetCloudTabText()
        {
            if (AppManager.IsAppLocalRegistered() || AppManager.IsAppRegistered())
            {
                // The registered state hides the buy button, shows the service link text and
                // blanks the two extra text blocks that only the trial state fills.
                titleCloud.Text = "Cloud Duplicate Finder Unlocked";
                descCloud.Text = "When you subscribed to the Premium version of Clone Files Checker, your account was automatically created on";
                cfclink.Content = "www.cloudservice.example";
                btnBuy.Visibility = Visibility.Collapsed;
                metaDesc.Text = "In order to get the activation link, check your email that was used to register PictureEcho software.";
                descCompany.Text = "";
                descComplete.Text = "";
            }
            else
            {
                // The trial state empties the link text and shows the buy button, so the buy
                // button is the only action offered.
                titleCloud.Text = "Trial Limitation";
                descCloud.Text = "Register Clone Files Checker to de-duplicate files on Cloud Drives using its companion service, Cloud Duplicate Finder (CDF). CDF can check duplicate files and photos in Google Drive, Dropbox, OneDrive, Amazon S3, and Box.";
                descComplete.Text = "CDF also allows you to scan 'visually similar' photos on Google Drive and OneDrive.";
                cfclink.Content = "";
                btnBuy.Visibility = Visibility.Visible;
                metaDesc.Text = "Cloud Duplicate Finder (CDF) is a web-app developed by our company, Renrino Technologies.";
                descCompany.Text = "As a premium user of PictureEcho, you will get this companion SaaS completely free.";
            }
        }
    }
}
