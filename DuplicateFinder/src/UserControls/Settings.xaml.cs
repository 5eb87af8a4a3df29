/*
 * A modal settings panel hosted by a ModalContentPresenter. It copies values between its controls
 * and AppSettings.Settings.Default. Loading fills every control group from the settings. Saving
 * runs the group setters in order, persists once and hides the panel, while cancel and close only
 * hide it. The excluded-folder list is edited in the ListBox and written back only on save. The
 * network-drive checkbox is the exception: it writes the registry and saves the settings the
 * moment it changes. Clearing cloud credentials confirms with the user, then raises a bubbling
 * RegisterActionEvent for an ancestor to handle.
 */
using DuplicateFinder.AppSettings;
using DuplicateFinder.Core;
using DuplicateFinder.Extension;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DuplicateFinder.UserControls
{
    public partial class Settings : UserControl
    {
        /// <summary>
        /// Supplied by the constructor and used only to hide this panel, so it must not be null
        /// when a close, cancel or save button is clicked.
        /// </summary>
        ModalContentPresenter presenter;
        public static readonly RoutedEvent RegisterActionEvent = EventManager.RegisterRoutedEvent("RegisterAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(Settings));
        public event RoutedEventHandler RegisterActionEventHandler
        {
            add
            {
                AddHandler(RegisterActionEvent, value);
            }
            remove
            {
                RemoveHandler(RegisterActionEvent, value);
            }
        }
        public Settings(ModalContentPresenter prest)
        {
            this.presenter = prest;  
            InitializeComponent();
        }

        /// <summary>
        /// Each Loaded event refills every control from the stored settings, replacing any values
        /// the controls held.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSettings();
        }
       
        #region Events

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            presenter.HideModalContent();
        }

        private void btnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // All setters write into Settings.Default first, and the single Save call afterwards
            // persists them together. SetPreferences may also add or remove the Explorer context
            // menu entry as a side effect.
            SetSearchOption();
            SetFileNFolderOption();
            SetPreferences();
            SetExcludePath();
            SetExtensions();
            DuplicateFinder.AppSettings.Settings.Default.Save();         
            presenter.HideModalContent();         
        }

        private void SetExtensions()
        {
            // Trim and then Replace remove every space, so " .zip, .rar " is stored as
            // ".zip,.rar".
            DuplicateFinder.AppSettings.Settings.Default.extArchives = txtArchieveExt.Text.Trim().Replace(" ","");
            DuplicateFinder.AppSettings.Settings.Default.extDocument = txtDocumentExt.Text.Trim().Replace(" ","");
            DuplicateFinder.AppSettings.Settings.Default.extImages = txtImageExt.Text.Trim().Replace(" ","");
            DuplicateFinder.AppSettings.Settings.Default.extMusic = txtMusicExt.Text.Trim().Replace(" ","");
            DuplicateFinder.AppSettings.Settings.Default.extVideos = txtVideoExt.Text.Trim().Replace(" ","");
        }
       

        private void btnCancelSettings_Click(object sender, RoutedEventArgs e)
        {
            presenter.HideModalContent();          
        }
        private void btnResetSettings_Click(object sender, RoutedEventArgs e)
        {           
            // After the settings revert to their defaults and the default paths are set again,
            // LoadSettings refreshes the controls. The panel stays open.
            DuplicateFinder.AppSettings.Settings.Default.Reset();
            Functions.SetDefaultPaths();
            LoadSettings();                   
        }

        #endregion

        #region Load User Settings

        void LoadSettings()
        {
            LoadSearchOption();
            LoadFileNFolderOption();
            LoadPreferences();
            LoadExcludedPath();
            LoadExtensions();
        }

        void LoadExtensions()
        {
            txtArchieveExt.Text = DuplicateFinder.AppSettings.Settings.Default.extArchives;
            txtDocumentExt.Text = DuplicateFinder.AppSettings.Settings.Default.extDocument;
            txtImageExt.Text = DuplicateFinder.AppSettings.Settings.Default.extImages;
            txtMusicExt.Text = DuplicateFinder.AppSettings.Settings.Default.extMusic;
            txtVideoExt.Text = DuplicateFinder.AppSettings.Settings.Default.extVideos;
        }

        void LoadSearchOption()
        {

            // The three checks are independent, so a stored value outside 0 to 2 leaves the radio
            // buttons as they were.
            if (DuplicateFinder.AppSettings.Settings.Default.SearchMethod == 0)
            {
                rbMD5.IsChecked = true;
            }
            if (DuplicateFinder.AppSettings.Settings.Default.SearchMethod == 1)
            {
                rbSHA1.IsChecked = true;
            }

            if (DuplicateFinder.AppSettings.Settings.Default.SearchMethod == 2)
            {
                rbCRC32.IsChecked = true;
            }
        }

        void LoadFileNFolderOption()
        {
            chkSkipTempFiles.IsChecked = DuplicateFinder.AppSettings.Settings.Default.SkipTempFiles;
            chkSkipSysFolder.IsChecked = DuplicateFinder.AppSettings.Settings.Default.SkipSystemFolders;
            chkSkipSysFiles.IsChecked = DuplicateFinder.AppSettings.Settings.Default.SkipSystemFiles;
            chkSkipHidFiles.IsChecked = DuplicateFinder.AppSettings.Settings.Default.SkipHiddenObject;
            chkScanRecycle.IsChecked = DuplicateFinder.AppSettings.Settings.Default.DoNotScanRecycleBin;
            chkIgnoreZeroBytes.IsChecked = DuplicateFinder.AppSettings.Settings.Default.IgnoreZeroBytes;
        }

        void LoadPreferences()
        {
            // Setting chkAddNetwork.IsChecked below raises its Checked or Unchecked handler when
            // the value changes, which writes the registry and saves settings during loading.
            txtBackUpPath.Text = DuplicateFinder.AppSettings.Settings.Default.BackUpPath;
            chkAllowMenu.IsChecked = DuplicateFinder.AppSettings.Settings.Default.AddInContextMenu;
            ChkEnableBackUp.IsChecked = DuplicateFinder.AppSettings.Settings.Default.IsBackUpEnable;
            chkAddNetwork.IsChecked = DuplicateFinder.AppSettings.Settings.Default.IsMappedDrive;
            cblanguage.SelectedItem = DuplicateFinder.AppSettings.Settings.Default.Language;
        }
        void LoadExcludedPath()
        {
            StringCollection coll = DuplicateFinder.AppSettings.Settings.Default.ExcludedPath;
            // Clearing first keeps repeated loads, such as after a reset, from duplicating
            // entries.
            if (lstExclduePath.Items.Count > 0)
            {
                lstExclduePath.Items.Clear();
            }

            if (coll != null)
            {
                foreach (string p in coll)
                {
                    ListBoxItem twi = new ListBoxItem();
                    twi.Content = p;
                    lstExclduePath.Items.Add(twi);
                }
            }
            // With at least one path, the first path is selected and the remove and clear buttons
            // are enabled.
            if (lstExclduePath.Items.Count >= 1)
            {
                lstExclduePath.SelectedIndex = 0;
                btnRemoveExcludePath.IsEnabled = true;
                btnClearExcludePath.IsEnabled = true;
            }
        }
        #endregion

        #region Save Setting

        void SetSearchOption()
        {
            // If no radio button is checked, SearchMethod keeps its previous value.
            if (rbMD5.IsChecked == true)
            {
                DuplicateFinder.AppSettings.Settings.Default.SearchMethod = 0;
            }
            if (rbSHA1.IsChecked == true)
            {
                DuplicateFinder.AppSettings.Settings.Default.SearchMethod = 1;
            }
            if (rbCRC32.IsChecked == true)
            {
                DuplicateFinder.AppSettings.Settings.Default.SearchMethod = 2;
            }
        }
        void SetPreferences()
        {

            DuplicateFinder.AppSettings.Settings.Default.AddInContextMenu = chkAllowMenu.IsChecked.Value;
            // If adding or removing the Explorer context menu entry fails, the saved flag goes back
            // to the state the entry still has and the user is told.
            try
            {
                if (chkAllowMenu.IsChecked.Value)
                {
                    FolderShellExtension.AddOption_ContextMenu();
                }
                else
                {
                    FolderShellExtension.RemoveOption_ContextMenu();
                }
            }
            catch (Exception ex)
            {
                DuplicateFinder.AppSettings.Settings.Default.AddInContextMenu = !chkAllowMenu.IsChecked.Value;
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }          
            DuplicateFinder.AppSettings.Settings.Default.IsBackUpEnable = ChkEnableBackUp.IsChecked.Value;
            DuplicateFinder.AppSettings.Settings.Default.BackUpPath = txtBackUpPath.Text.Trim();
            // With no language selected, the stored language is kept.
            DuplicateFinder.AppSettings.Settings.Default.Language = cblanguage.SelectedValue?.ToString() ?? DuplicateFinder.AppSettings.Settings.Default.Language;
        }
        void SetFileNFolderOption()
        {
            // GetValueOrDefault maps an unset (null) checkbox state to false.
            DuplicateFinder.AppSettings.Settings.Default.SkipTempFiles = chkSkipTempFiles.IsChecked.GetValueOrDefault();
            DuplicateFinder.AppSettings.Settings.Default.SkipSystemFolders = chkSkipSysFolder.IsChecked.GetValueOrDefault();
            DuplicateFinder.AppSettings.Settings.Default.SkipSystemFiles = chkSkipSysFiles.IsChecked.GetValueOrDefault();
            DuplicateFinder.AppSettings.Settings.Default.SkipHiddenObject = chkSkipHidFiles.IsChecked.GetValueOrDefault();
            DuplicateFinder.AppSettings.Settings.Default.DoNotScanRecycleBin = chkScanRecycle.IsChecked.GetValueOrDefault();
            DuplicateFinder.AppSettings.Settings.Default.IgnoreZeroBytes = chkIgnoreZeroBytes.IsChecked.GetValueOrDefault();
        }
         void SetExcludePath()
         {
             // Rebuilds the collection from each ListBoxItem's content in display order, replacing
             // the stored collection rather than merging with it.
             StringCollection coll = new StringCollection();       
                foreach (ListBoxItem li in lstExclduePath.Items)
                {                   
                    coll.Add(li.Content.ToString());                   
                }
            if (coll.Count > 0)
            {
                DuplicateFinder.AppSettings.Settings.Default.ExcludedPath = coll;
            }
            else
            {
                // An empty list is never stored; Functions.SetDefaultPaths takes its place. So
                // clearing every excluded folder and saving brings the default excluded folders
                // back rather than leaving none.
                Functions.SetDefaultPaths();
            }
           
         }
        #endregion

        #region Excluded Paths

        /// <summary>
        /// Adds the chosen folder at the top and selects it, but only if Functions.ISItemExist does
        /// not find it already in the list. A duplicate pick is ignored without a message.
        /// </summary>
        private void btnAddExcludePath_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {               
                ListBoxItem twi = new ListBoxItem();
                twi.Content = dlg.FileName;
                           
                if (lstExclduePath == null || !Functions.ISItemExist(lstExclduePath, twi.Content.ToString()))
                {
                    lstExclduePath.Items.Insert(0, twi);
                    lstExclduePath.SelectedIndex = 0;
                    if (lstExclduePath.Items.Count >= 1)
                    {
                        btnRemoveExcludePath.IsEnabled = true;
                        btnClearExcludePath.IsEnabled = true;
                    }
                }                           
            }   
                       
        }

        private void btnRemoveExcludePath_Click(object sender, RoutedEventArgs e)
        {
            // The index is captured before RemoveAt because removing the item changes
            // SelectedIndex.
            int index = lstExclduePath.SelectedIndex;
            if (lstExclduePath.Items.Count >= 1 && index >= 0)
            {
                lstExclduePath.Items.RemoveAt(lstExclduePath.SelectedIndex);


                // Removing the first item selects the new first item. Removing the only item
                // disables both buttons. Otherwise the item above is selected: with [A,B,C] and C
                // at index 2 removed, index 1 (B) is selected.
                if (index == 0 && lstExclduePath.Items.Count > 0)
                {
                    lstExclduePath.SelectedIndex = 0;
                    return;
                }
                else if (index == 0 && lstExclduePath.Items.Count == 0)
                {
                    btnRemoveExcludePath.IsEnabled = false;
                    btnClearExcludePath.IsEnabled = false;
                    return;
                }
                else
                {
                    lstExclduePath.SelectedIndex = index -= 1;
                }
            }           
        }

        private void btnClearExcludePath_Click(object sender, RoutedEventArgs e)
        {
            // The list is only emptied in the control here; when saved, an empty list is replaced
            // by the default paths.
            if (lstExclduePath.Items.Count >= 1)
            {
                lstExclduePath.Items.Clear();
                btnClearExcludePath.IsEnabled = false;
            }
        }
        #endregion



        #region Backup Path
        private void btnSetBackUpPath_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // A fixed History subfolder path is appended to the chosen folder, so picking
                // D:\Backups stores D:\Backups followed by that subfolder path. The folder is not
                // created here.
                txtBackUpPath.Text = dlg.FileName + @"\Clone Files Checker\History";
            }
        }
        #endregion

        #region Clear Cloud Credentials
        private void btnClearCloudCred_Click(object sender, RoutedEventArgs e)
        {
            // The presence of a Credentials folder under roaming AppData is what counts as being
            // signed in. This control deletes nothing itself; it only raises RegisterActionEvent
            // after the user confirms.
            string pathToAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string cloudpath = Path.Combine(pathToAppData, "Clone Files Checker\\Credentials");
            if (Directory.Exists(cloudpath))
            {
                MessageBoxResult result = CustomMessageBox.Show("You will be signed out from all cloud drives. Proceed?", "Clone Files Checker", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {                  
                    RoutedEventArgs newEventArgs = new RoutedEventArgs(Settings.RegisterActionEvent);
                    RaiseEvent(newEventArgs);
                }               
            }
            else
            {                
                CustomMessageBox.Show("No cloud drive is signed in.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }
        #endregion

        /// <summary>
        /// Takes effect immediately and outside Save/Cancel: writes EnableLinkedConnections = 1
        /// through RegistryHelper, stores IsMappedDrive and saves settings at once.
        /// </summary>
        private void chkAddNetwork_Checked(object sender, RoutedEventArgs e)
        {
            int value = 1;
            RegistryHelper.SetRegistryKeyNetwork("EnableLinkedConnections", value);
            DuplicateFinder.AppSettings.Settings.Default.IsMappedDrive = chkAddNetwork.IsChecked.Value;
            DuplicateFinder.AppSettings.Settings.Default.Save();
            txtMappedDrive.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Mirrors the Checked handler, writing 0 and hiding the mapped-drive note, again saving
        /// immediately.
        /// </summary>
        private void chkAddNetwork_Unchecked(object sender, RoutedEventArgs e)
        {
            int value = 0;
            RegistryHelper.SetRegistryKeyNetwork("EnableLinkedConnections", value);
            DuplicateFinder.AppSettings.Settings.Default.IsMappedDrive = chkAddNetwork.IsChecked.Value;
            DuplicateFinder.AppSettings.Settings.Default.Save();
            txtMappedDrive.Visibility = Visibility.Hidden;
        }
    }
}
