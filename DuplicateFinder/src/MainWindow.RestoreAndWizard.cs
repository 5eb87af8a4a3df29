/*
 * Handles the main window's restore of earlier cleanups, registration, help links and the
 * processing step of the quick-fix wizard. btnRestore_Click builds the restore list for the
 * selected history record, either from its backup zip and log or from its move record.
 * btnRestoreDone_Click puts the ticked files back on a background worker, then marks the record
 * restored and reloads the history. wzManger_OnProcess ticks every file but one per group and
 * hands the ticked files to the chosen action, subject to the trial group limit. Per-transaction
 * files live under Functions.APPDATAPATH in a folder named by the transaction id.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Windows.Navigation;
using Ionic.Zip;

// AUTOUPDATER
using AppUpdater.Core;
using DuplicateFinder.Core;
using DuplicateFinder.AppSettings;
using Settings = DuplicateFinder.AppSettings.Settings;
using DuplicateFinder.Extension;
using DuplicateFinder.UserControls;





namespace DuplicateFinder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
       /// <summary>
       /// Handling event on restoration
       /// </summary>
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // The modal panel is reused for every dialog, so it is emptied before the restore view
            // is built; btnRestoreDone_Click later expects that view as its first child.
            pnlModelContent.Children.Clear();
            RestoreView rv = new RestoreView();
            // Close and cancel reuse the main window's existing handlers; only the done button is
            // specific to the restore.
            rv.btnClose.Click += new RoutedEventHandler(this.btnActionWizardClose_Click);
            rv.btnCancelRestore.Click += new RoutedEventHandler(btnCancelSettings_Click);
            rv.btnRestoreDone.Click += new RoutedEventHandler(btnRestoreDone_Click);

            if (rv.lstBackFileCollection != null) { rv.lstBackFileCollection.Clear(); } else { rv.lstBackFileCollection = new ObservableCollection<BackUpFile>(); }
            // The list is bound to the view before it is filled, so rows appear as they are added.
            rv.lvBackupFiles.ItemsSource = rv.lstBackFileCollection;
            // Any exception while building the list is shown to the user, and the empty-list check
            // below then decides whether the view opens.
            try
            {
                TransactionWriter transaction = (TransactionWriter)lvBackUps.SelectedItem;
                // ActionPerformed is stored as the enum's name, so the kind of cleanup is told
                // apart by string comparison. A move to bin, or any other value, adds no rows.
                if (transaction.ActionPerformed == ActionSet.PERMNANTDELETE.ToString())
                {
                    // A permanent delete keeps its files in BackUp.zip inside the transaction
                    // folder; without that archive there is nothing to list.
                    if (!System.IO.File.Exists(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUp.zip")) || !System.IO.File.Exists(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUp.zip")))
                    {
                        CustomMessageBox.Show("BackUp files has been deleted from history somehow!", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return;
                    }
                    string textFile = System.IO.Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUplog.txt");
                    Dictionary<string, string> lines = new Dictionary<string, string>();
                    if (File.Exists(textFile))
                    {
                        using (TextReader reader = File.OpenText(textFile))
                        {
                            string text;
                            while ((text = reader.ReadLine()) != null)
                            {
                                // Each log line is split at its first "|" after "||" is collapsed.
                                // The key is the text after the last backslash, which is the zip
                                // entry name, and the value is the original folder with its
                                // trailing backslash: "C:\Docs\a.txt||D:\Bk\a.txt_7" maps
                                // "a.txt_7" to "C:\Docs\". A repeated key throws and ends the
                                // listing.
                                string name = text.Replace("||", "|").Split('|').First();
                                lines.Add(text.Substring(text.LastIndexOf("\\") + 1), name.Substring(0, name.LastIndexOf("\\") + 1));
                            }
                        }
                    }
                    // Entries are listed in sorted order. Every entry must have a matching log
                    // key, or the lookup throws and the listing stops.
                    using (ZipFile backUpZip = ZipFile.Read(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUp.zip")))
                    foreach (ZipEntry entry in backUpZip.EntriesSorted)
                    {
                        string key = entry.FileName;
                        BackUpFile backfile = new BackUpFile();
                        backfile.UniqueName = entry.FileName;
                        // The display name drops the suffix after the last underscore, so
                        // "a.txt_7" shows as "a.txt"; an entry name with no underscore makes
                        // Substring throw.
                        backfile.Name = entry.FileName.Substring(0, entry.FileName.LastIndexOf('_'));
                        backfile.FilePath = lines[key];
                        backfile.Size = Misc.GetFormatedSize(Convert.ToDecimal(entry.UncompressedSize), 3);
                        backfile.Length = entry.UncompressedSize;
                        // Type is the text after the last dot of the display name, so "a.tar.gz"
                        // gives "gz"; a name with no dot gets "Unknown".
                        if (backfile.Name.Split('.').Count() > 1) { backfile.Type = backfile.Name.Split('.').Last().ToString(); } else { backfile.Type = "Unknown"; }
                        rv.lstBackFileCollection.Add(backfile);
                    }
                }
                else if (transaction.ActionPerformed == ActionSet.MOVETOFOLDER.ToString())
                {
                    // A move keeps its source and destination pairs in Restore.xml inside the
                    // transaction folder.
                    if (!System.IO.File.Exists(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\Restore.xml")) || !System.IO.File.Exists(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\Restore.xml")))
                    {
                        CustomMessageBox.Show("Files has been deleted from history somehow!", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return;
                    }
                    string FileWithFullPath = System.IO.Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\Restore.xml");
                    List<DuplicateFinder.Model.RestoreData> rlist = new List<DuplicateFinder.Model.RestoreData>();
                    if (File.Exists(FileWithFullPath))
                    {
                        RestoreManager rmanager = new RestoreManager(FileWithFullPath);
                        // readXML returns two parallel lists, sources first and destinations
                        // second, paired by index; the destination list must be at least as long
                        // as the source list.
                        List<List<string>> list = rmanager.readXML(FileWithFullPath);
                        List<string> source = list[0];
                        List<string> destination = list[1];
                        for (int i = 0; i < source.Count; i++)
                        {
                            DuplicateFinder.Model.RestoreData rdata = new DuplicateFinder.Model.RestoreData();
                            rdata.Source = source[i];
                            rdata.Destination = destination[i];
                            rlist.Add(rdata);
                        }
                    }
                    foreach (DuplicateFinder.Model.RestoreData data in rlist)
                    {
                        try
                        {
                            string fileName = System.IO.Path.GetFileName(data.Source);
                            // The moved file is looked up in the record's FileMovePath by the
                            // source's file name. If it is gone, reading Length throws and the
                            // inner catch skips it, so files already taken back drop out of the
                            // list.
                            FileInfo fileinfo = new FileInfo(transaction.FileMovePath + "\\" + fileName);
                            BackUpFile backfile = new BackUpFile();
                            backfile.Name = fileinfo.Name;
                            backfile.UniqueName = fileinfo.Name;
                            backfile.FilePath = data.Source;
                            backfile.Dest = data.Destination;
                            backfile.Size = Misc.GetFormatedSize(Convert.ToDecimal(fileinfo.Length), 3);
                            backfile.Length = fileinfo.Length;
                            if (backfile.Name.Split('.').Count() > 1) { backfile.Type = backfile.Name.Split('.').Last().ToString(); } else { backfile.Type = "Unknown"; }
                            rv.lstBackFileCollection.Add(backfile);

                        }
                        catch (Exception ex)
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SetFormActive();
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            // Also reached after an exception. An empty list is reported as already restored or
            // moved, and the view is not shown.
            if (rv.lstBackFileCollection.Count == 0)
            {
                SetFormActive();
                CustomMessageBox.Show("Files have already been restored or moved", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
            pnlModelContent.Children.Add(rv);
            this.modalPresenter.ShowModalContent();
        }

        private void btnRestoreDone_Click(object sender, RoutedEventArgs e)
        {
            // Relies on the restore view being the only child that btnRestore_Click placed in the
            // panel.
            RestoreView rstview = (RestoreView)pnlModelContent.Children[0];
            int CountTotalRestored = 0;
            // Nothing happens unless at least one row is ticked.
            if (!rstview.lstBackFileCollection.Where(b => b.Checked).Any()) { CustomMessageBox.Show("Please select atleast one record", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return; }
            try
            {
                CountTotalRestored = rstview.lstBackFileCollection.Where(b => b.Checked).Count();
                TransactionWriter transaction = (TransactionWriter)lvBackUps.SelectedItem;
                // Moved files are moved back; every other record type is restored from its backup
                // zip.
                if (transaction.ActionPerformed == ActionSet.MOVETOFOLDER.ToString())
                {
                    using (BackgroundWorker bwRestore = new BackgroundWorker())
                    {
                        // The ticked rows are copied to a list on the UI thread, so the worker can
                        // remove rows from the bound collection while it loops over this copy.
                        var bkFiles = rstview.lstBackFileCollection.Where(b => b.Checked).ToList();
                        // failedCount is written by the worker and read by the completion handler,
                        // which runs after the worker has finished.
                        int failedCount = 0;
                        bwRestore.DoWork += (object s, DoWorkEventArgs d) =>
                        {
                            ShowProgress();
                            Dictionary<string, string> pathList = new Dictionary<string, string>();
                            int TotalCount = bkFiles.Count();
                            int CurrentCount = 0;
                            foreach (BackUpFile bkf in bkFiles)
                            {
                                CurrentCount++;
                                ShowProgressText("Restoring File " + CurrentCount + " of " + TotalCount);

                                // A row whose file is no longer at FilePath is skipped without
                                // counting as a failure.
                                if (File.Exists(bkf.FilePath))
                                {
                                    string getNameWithoutUniqElement = bkf.UniqueName;
                                    bool IsFileRestored = false;
                                    string destinationPath = String.Empty;
                                    // A unique name holding a backslash keeps its folder part
                                    // under Dest, joined as is: Dest "C:\Photos\" with
                                    // "Trip\a.jpg" gives folder "C:\Photos\Trip" and name "a.jpg".
                                    // Otherwise Dest is used when it exists, and the file's
                                    // current folder when it does not.
                                    if (getNameWithoutUniqElement.Contains('\\'))
                                    {
                                        destinationPath = bkf.Dest + getNameWithoutUniqElement.Substring(0, getNameWithoutUniqElement.LastIndexOf('\\'));
                                        getNameWithoutUniqElement = bkf.Name;
                                    }
                                    else { if (Directory.Exists(bkf.Dest)) { destinationPath = bkf.Dest; } else { destinationPath = Path.GetDirectoryName(bkf.FilePath); } }


                                    string destinationFile = destinationPath + "\\" + getNameWithoutUniqElement;
                                    FileInfo info = new FileInfo(destinationFile);
                                    // On a name clash, a random four-digit suffix is added before
                                    // the extension, so "a.jpg" may become "a_4821.jpg".
                                    if (info.Exists)
                                    {
                                        string newFile = Path.GetFileNameWithoutExtension(bkf.Name) + "_" + new Random().Next(1000, 9999) + Path.GetExtension(bkf.Name);
                                        destinationFile = destinationPath + "\\" + newFile;
                                    }
                                    if (!Directory.Exists(destinationPath)) { Directory.CreateDirectory(destinationPath); }

                                    // If the suffixed name also exists, the file stays where it is
                                    // and is not counted as failed; a move that throws is counted.
                                    if (!File.Exists(destinationFile)) { try { File.Move(bkf.FilePath, destinationFile); IsFileRestored = true; } catch { failedCount++; } }
                                    if (IsFileRestored)
                                    {
                                        // FreeSpace in the registry is a running byte total, and
                                        // each restored file subtracts its Length: 5000000 less a
                                        // 1200000-byte file leaves 3800000.
                                        string updatekey = DuplicateFinder.Core.RegistryHelper.GetRegistryKeyValue("FreeSpace").ToString();
                                        Int64 converted = Convert.ToInt64(updatekey);
                                        string freesize = (converted - bkf.Length).ToString();
                                        DuplicateFinder.Core.RegistryHelper.SetRegistryKeyValue("FreeSpace", freesize);
                                        // The bound collection may only be changed on the UI
                                        // thread, so the removal goes through the dispatcher and
                                        // waits for it.
                                        Dispatcher.Invoke(() => rstview.lstBackFileCollection.Remove(bkf));
                                    }
                                    if (File.Exists(destinationFile))
                                    {
                                        File.SetCreationTime(destinationFile, File.GetCreationTime(destinationFile));
                                        File.SetLastWriteTime(destinationFile, File.GetLastWriteTime(destinationFile));
                                        File.SetLastAccessTime(destinationFile, File.GetLastAccessTime(destinationFile));
                                    }
                                }
                            }
                        };
                        // Runs after the worker. On error the message is shown and the record is
                        // left as it was. Otherwise the record is marked restored, even when only
                        // some rows were ticked or some failed, and the history list is reloaded.
                        bwRestore.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs c) =>
                        {
                            if (c.Error != null)
                            {
                                HandleMemoryLeak();
                                SetFormActive();
                                CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                                HideProgress();
                                return;
                            }
                            transaction.IsRestored = true;
                            transaction.RestoreDate = DateTime.Now;
                            transaction.Save();
                            HideProgress();
                            LoadHistoryDetails();
                            if (failedCount > 0) { CustomMessageBox.Show(failedCount + " file(s) could not be restored.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); }
                        };
                        bwRestore.RunWorkerAsync();
                    }
                }
                else
                {
                    // Checked before the worker starts, so a missing archive stops the restore
                    // with a message.
                    if (!System.IO.File.Exists(System.IO.Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUp.zip"))) { CustomMessageBox.Show("The Backup file is missing", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return; }
                    using (BackgroundWorker bwRestore = new BackgroundWorker())
                    {
                        var bkFiles = rstview.lstBackFileCollection.Where(b => b.Checked).ToList();
                        int failedCount = 0;
                        bwRestore.DoWork += (object s, DoWorkEventArgs d) =>
                        {
                            ShowProgress();

                            Dictionary<string, string> pathList = new Dictionary<string, string>();
                            // Unlike the listing, the folder here is kept without its trailing
                            // backslash: "C:\Docs\a.txt||D:\Bk\a.txt_7" maps "a.txt_7" to
                            // "C:\Docs", and the file path is built with an explicit separator. A
                            // repeated key throws inside the worker.
                            if (File.Exists(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUplog.txt")))
                            {
                                string textFile = Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUplog.txt");
                                using (TextReader reader = File.OpenText(textFile))
                                {
                                    string text;
                                    while ((text = reader.ReadLine()) != null)
                                    {
                                        // Each line is "original path||backup path"; the backup file name is the
                                        // zip entry's name, and the original folder is where it goes back.
                                        string original = text.Substring(0, text.IndexOf("||"));
                                        pathList.Add(text.Substring(text.LastIndexOf("\\") + 1), original.Substring(0, original.LastIndexOf("\\")));
                                    }
                                }
                            }

                            int TotalCount = bkFiles.Count();
                            int CurrentCount = 0;
                            foreach (BackUpFile bkf in bkFiles)
                            {
                                CurrentCount++;
                                ShowProgressText("Restoring File " + CurrentCount + " of " + TotalCount);
                                // The archive is opened afresh for each file, and entries already
                                // removed fail ContainsEntry and are skipped.
                                using (ZipFile zip = new ZipFile(System.IO.Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\BackUp.zip")))
                                if (zip.ContainsEntry(bkf.UniqueName))
                                {
                                    // A unique name missing from the log throws here, which ends
                                    // the worker and is reported by the completion handler. Files
                                    // restored before it stay restored and out of the archive.
                                    string destinationPath = pathList[bkf.UniqueName];
                                    string destinationFile = destinationPath + "\\" + bkf.Name;
                                    FileInfo info = new FileInfo(destinationFile);

                                    bool IsFileRestored = false;
                                    if (info.Exists)
                                    {
                                        // The same clash rule as for moves, applied to the
                                        // existing file's name.
                                        string newFile = Path.GetFileNameWithoutExtension(info.Name) + "_" + new Random().Next(1000, 9999) + Path.GetExtension(info.Name);
                                        destinationFile = destinationPath + "\\" + newFile;
                                    }
                                    if (!Directory.Exists(destinationPath)) { Directory.CreateDirectory(destinationPath); }
                                    string restorepath = Functions.SafeGetDirectoryName(destinationFile);
                                    if (!File.Exists(destinationFile))
                                    {
                                        try
                                        {
                                            // The entry is written under the file's own name, not its unique one.
                                            using (FileStream output = File.Create(destinationFile)) { zip[bkf.UniqueName].Extract(output); }
                                            // The entry's stored modification time becomes the
                                            // restored file's last write time.
                                            File.SetLastWriteTime(destinationFile, zip[bkf.UniqueName].LastModified);
                                            // Sidecar names are the destination path plus
                                            // .clonecreate, .clonemodify or .cloneaccess; the
                                            // copies come from the transaction folder under the
                                            // entry's unique name.
                                            String createTime = destinationFile + ".clonecreate";
                                            String modifyTime = destinationFile + ".clonemodify";
                                            String accessTime = destinationFile + ".cloneaccess";
                                            if (File.Exists(createTime))
                                            {
                                                File.SetCreationTime(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".clonecreate"), File.GetCreationTime(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".clonecreate")));
                                                File.Copy(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".clonecreate"), createTime);
                                            }
                                            if (File.Exists(modifyTime))
                                            {
                                                File.SetLastWriteTime(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".clonemodify"), File.GetLastWriteTime(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".clonemodify")));
                                                File.Copy(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".clonemodify"), modifyTime);
                                            }
                                            if (File.Exists(accessTime))
                                            {
                                                File.SetLastAccessTime(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".cloneaccess"), File.GetLastAccessTime(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".cloneaccess")));
                                                File.Copy(Path.Combine(DuplicateFinder.Core.Functions.APPDATAPATH, transaction.TransactionId + "\\" + bkf.UniqueName + ".cloneaccess"), accessTime);
                                            }
                                            // The extension test is case-sensitive, so only
                                            // lower-case .pdf and .db files skip ChangeFileTime.
                                            if (!(Path.GetExtension(destinationFile).Equals(".pdf") || Path.GetExtension(destinationFile).Equals(".db")))
                                            {
                                                Functions.ChangeFileTime(destinationFile);
                                            }
                                            if (File.Exists(destinationFile))
                                            {
                                                File.SetCreationTime(destinationFile, File.GetCreationTime(destinationFile));
                                                File.SetLastWriteTime(destinationFile, File.GetLastWriteTime(destinationFile));
                                                File.SetLastAccessTime(destinationFile, File.GetLastAccessTime(destinationFile));
                                                // Set only when every step above succeeded. Any
                                                // exception in this block counts a failure and
                                                // leaves the entry in the archive, even if the file
                                                // was already written.
                                                IsFileRestored = true;
                                            }
                                        }
                                        catch { failedCount++; }
                                    }
                                    if (IsFileRestored)
                                    {
                                        // The entry is removed and the archive saved at once, so a
                                        // file cannot be restored twice from the same archive; the
                                        // archive is rewritten once per restored file.
                                        zip.RemoveEntry(bkf.UniqueName);
                                        zip.Save();
                                        string updatekey = DuplicateFinder.Core.RegistryHelper.GetRegistryKeyValue("FreeSpace").ToString();
                                        // The same running byte total as for moves.
                                        DuplicateFinder.Core.RegistryHelper.SetRegistryKeyValue("FreeSpace", Convert.ToInt64(updatekey) - bkf.Length);
                                        Dispatcher.Invoke(() => rstview.lstBackFileCollection.Remove(bkf));
                                    }
                                }
                            }

                        };
                        // The same completion as for moves: unless the worker threw, the record is
                        // marked restored, saved and the history reloaded.
                        bwRestore.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs c) =>
                        {
                            if (c.Error != null)
                            {
                                HandleMemoryLeak();
                                SetFormActive();
                                CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                                HideProgress();
                                return;
                            }
                            transaction.IsRestored = true;
                            transaction.RestoreDate = DateTime.Now;
                            transaction.Save();
                            HideProgress();
                            LoadHistoryDetails();
                            if (failedCount > 0) { CustomMessageBox.Show(failedCount + " file(s) could not be restored.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); }
                        };
                        bwRestore.RunWorkerAsync();
                    }
                }

            }
            catch (Exception ex)
            {

                // Catches only what fails before the worker starts; errors inside the worker
                // arrive through the completion handler.
                HandleMemoryLeak();
                SetFormActive();
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                HideProgress();
            }
        }

        // REG EVENTS
        private void btnRegisterApplication_Click(object sender, RoutedEventArgs e)
        {
            bool valid = false;
            // The email is lower-cased and the key upper-cased before any check, so every later
            // comparison, including the invalid-key list, sees these forms.
            var email = this.txtRegEmail.Text.Trim().ToLower();
            var key = this.txtRegKey.Text.Trim().ToUpper();

            // Empty fields are refused one at a time, email first.
            if (email.Length < 1)
            {
                CustomMessageBox.Show("Please enter your registered email address", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return;
            }
            if (key.Length < 1)
            {
                CustomMessageBox.Show("Please enter your registered License key", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return;
            }

            // The pattern allows only lower-case letters, which fits because the email was
            // lower-cased; surrounding spaces were already trimmed.
            if (!System.Text.RegularExpressions.Regex.IsMatch(email, @"\A(?:[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?)\Z"))
            { CustomMessageBox.Show("Please enter a valid email address", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return; }

            // A key needs at least four dash-separated parts: "AB12-CD34-EF56-GH78" passes, while
            // "AB12-CD34-EF56" is refused.
            if (key.Split('-').Count() < 4)
            { CustomMessageBox.Show("Please enter a valid License key", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); return; }

            // Only a key that passes this local check goes on to the invalid-key list and
            // activation.
            if (Core.LicenseManager.ValidateKey(email, key))
            {
                var errorMessage = "";
                MessageBoxImage img = MessageBoxImage.Information;
                try
                {
                    // InvalidKeys is a comma-separated list compared exactly. With "K1,K2" the key
                    // K2 is refused, but with "K1, K2" the entry is " K2" and does not match. An
                    // empty value accepts any key.
                    var keyInvalids = Convert.ToString(Core.RegistryHelper.GetRegistryKeyValue("InvalidKeys"));

                    if (keyInvalids != string.Empty)
                    {
                        if (keyInvalids.Split(',').Any())
                        {
                            var values = new List<string>(keyInvalids.Split(','));
                            if (values.Contains(key)) { errorMessage = "Please enter a valid License key"; valid = false; img = MessageBoxImage.Warning; }
                            else { valid = true; }
                        }
                        else if (keyInvalids == key) { errorMessage = "Please enter a valid License key"; valid = false; img = MessageBoxImage.Warning; }
                        else { valid = true; }
                    }
                    else { valid = true; }

                    if (valid)
                    {
                        // With a connection the key is verified online. Without one, the key is
                        // stored as offline-registered and activation is reported at once.
                        if (DuplicateFinder.Core.Functions.CheckForInternetConnection())
                        {
                            var response = AppManager.OnlineVerifyKey(email, key);
                            if (response.Success)
                            {
                                // A successful online check records both registration flags, the
                                // email and the key, and shows the server's message.
                                errorMessage = response.Message;
                                this.txtRegEmail.IsEnabled = false;
                                this.txtRegKey.IsEnabled = false;
                                Core.RegistryHelper.SetRegistryKeyValue("IsOnlineRegistered", true);
                                Core.RegistryHelper.SetRegistryKeyValue("IsOfflineRegistered", true);
                                Core.RegistryHelper.SetRegistryKeyValue("RegisteredEmail", email);
                                Core.RegistryHelper.SetRegistryKeyValue("RegisteredKey", key);
                                // Clearing the expiry flag and saving lets processing run again,
                                // and ExpireDate returns to the settings' default value.
                                Settings.Default.SoftwareExpired = false;
                                Settings.Default.ExpireDate = DateTime.MinValue;
                                Settings.Default.Save();
                            }
                            else
                            {
                                // A refused online check shows the server's message as a warning,
                                // and the input boxes are disabled as well.
                                img = MessageBoxImage.Warning;
                                errorMessage = response.Message;
                                this.txtRegEmail.IsEnabled = false;
                                this.txtRegKey.IsEnabled = false;
                            }

                        }
                        else
                        {
                            Core.RegistryHelper.SetRegistryKeyValue("IsOfflineRegistered", true);
                            Core.RegistryHelper.SetRegistryKeyValue("RegisteredEmail", email);
                            Core.RegistryHelper.SetRegistryKeyValue("RegisteredKey", key);
                            errorMessage = "Congratulations! You have successfully activated the PRO version of Clone Files Checker.";
                            Settings.Default.SoftwareExpired = false;
                            Settings.Default.ExpireDate = DateTime.MinValue;
                            Settings.Default.Save();
                            this.txtRegEmail.IsEnabled = false;
                            this.txtRegKey.IsEnabled = false;
                        }
                    }

                }
                catch (Exception ex) { CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand); }
                // Every path that reaches this point shows errorMessage with the icon chosen
                // above.
                CustomMessageBox.Show(errorMessage, "Clone Files Checker", MessageBoxButton.OK, img);
                return;
            }
            else
            {
                CustomMessageBox.Show("Your registered email or Serial key is invalid.", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }
        }

        private void txtIgnoreMinSize_KeyDown(object sender, KeyEventArgs e)
        {
            // Only top-row digits, keypad digits and Backspace get through; every other key,
            // including Tab, Delete and the arrows, is swallowed.
            if ((e.Key >= Key.D0 && e.Key <= Key.D9) || (e.Key >= Key.NumPad0 && e.Key <= Key.NumPad9) || e.Key == Key.Back)
                e.Handled = false;
            else
                e.Handled = true;
        }

        //LINKS E View
        private void VideoHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // A configured tutorial path takes precedence over the hyperlink's own address; the
            // help, support and purchase links below follow the same rule with their own settings.
            Process.Start(new ProcessStartInfo(string.IsNullOrEmpty(Settings.Default.videoTutorialPath) ? e.Uri.AbsoluteUri : Settings.Default.videoTutorialPath));

            // Marking the event handled stops the hyperlink from also navigating on its own.
            e.Handled = true;
        }
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (string.IsNullOrEmpty(Settings.Default.FAQPath))
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            else
            {
                Process.Start(new ProcessStartInfo(Settings.Default.FAQPath));
            }

            e.Handled = true;
        }

        private void Supplink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (string.IsNullOrEmpty(Settings.Default.SupportPath))
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            else
            {
                Process.Start(new ProcessStartInfo(Settings.Default.SupportPath));
            }

            e.Handled = true;
        }

        private void UpdateLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Without a connection the click does nothing and shows no message.
            if (DuplicateFinder.Core.Functions.CheckForInternetConnection())
            {
                // AUTOUPDATER
                if (string.IsNullOrEmpty(Settings.Default.UpdatePath))
                {
                    // IgnoreReminder is set before Start so that it applies to this check.
                    AppUpdater.Core.AutoUpdater.IgnoreReminder = true;
                    AutoUpdater.Start("https://vendor.example/Update/CloneFilesCheckerInfo.xml");
                }
                else
                {
                    AppUpdater.Core.AutoUpdater.IgnoreReminder = true;
                    // Because UpdatePath has a non-empty default, this branch runs unless the
                    // setting has been cleared.
                    AutoUpdater.Start(Settings.Default.UpdatePath);
                }
            }
            e.Handled = true;
        }

        private void RegLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            if (string.IsNullOrEmpty(Settings.Default.PurchasePath))
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            }
            else
            {
                Process.Start(new ProcessStartInfo(Settings.Default.PurchasePath));
            }

            e.Handled = true;
        }

        private void wzManger_OnProcess(object sender, EventArgs e)
        {
            // An expired copy goes to the expiry screen, and nothing is processed.
            if (Settings.Default.SoftwareExpired) { expireSoftwareScreen(); return; }
            ResetMediaElement();
            // The list is disabled while its rows are re-ticked and enabled again when the worker
            // completes.
            lvFiles.IsEnabled = false;
            ShowProgress(true);
            // The rows are read here on the UI thread; the worker only works on this copy.
            var items = lvFiles.Items.Cast<DuplicateFilesList>().ToList();
            // The worker only changes the rows' Checked flags; the action itself starts from the
            // completion handler on the UI thread.
            using (BackgroundWorker bwScan = new BackgroundWorker())
            {

                // Ticks every file row not already acted on, then unticks one row per group to
                // keep: the newest creation date when IsHoldNewFiles is set, otherwise the oldest.
                // Groups must be contiguous in list order, since a change of GrpNumber is what
                // closes a group, and header rows are skipped.
                bwScan.DoWork += (object s, DoWorkEventArgs d) =>
                {

                    DuplicateFilesList OriginalItem = null;
                    long originalDate = long.MinValue;
                    long originalMaxDate = long.MaxValue;
                    // Example with dates 5, 9, 7 in group 1 and 3, 4 in group 2. The kept date
                    // climbs to 9 in group 1. The first row of group 2 unticks the group-1 row
                    // dated 9 and restarts at 3, and the last row raises it to 4 and unticks that
                    // row. Rows 9 and 4 stay unticked.
                    if (wzManger.IsHoldNewFiles)
                    {
                        int Counter = 0;
                        foreach (DuplicateFilesList item in items)
                        {
                            Counter++;
                            if (!(item.IsGroup))
                            {

                                if (!(item.ActionDone)) { item.Checked = true; }
                                // On a group change the kept row of the previous group is
                                // unticked, and the new group's first row becomes the starting
                                // candidate whatever its date.
                                if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber)
                                {
                                    // The lookup always finds a row because originalDate was taken
                                    // from a row of that group. With equal dates, the first such
                                    // row in list order is the one kept.
                                    items.Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup).Where(j => j.CreationDate == originalDate).FirstOrDefault().Checked = false;
                                    OriginalItem = item;
                                    originalDate = item.CreationDate;
                                }
                                else if (item.CreationDate >= originalDate)
                                {
                                    originalDate = item.CreationDate;
                                    OriginalItem = item;
                                }
                                // The last group has no following group to close it, so the final
                                // row of the whole list unticks that group's kept row.
                                if (Counter == items.Count && originalDate != long.MinValue)
                                {
                                    items.Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup).Where(j => j.CreationDate == originalDate).FirstOrDefault().Checked = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // The same walk, keeping the oldest: with dates 5, 9, 7 and 3, 4, the rows
                        // dated 5 and 3 stay unticked.
                        int Counter = 0;
                        foreach (DuplicateFilesList item in items)
                        {
                            Counter++;
                            if (!(item.IsGroup))
                            {
                                if (!(item.ActionDone)) { item.Checked = true; }
                                if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber)
                                {
                                    items.Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup).Where(j => j.CreationDate == originalMaxDate).FirstOrDefault().Checked = false;
                                    OriginalItem = item;
                                    originalMaxDate = item.CreationDate;
                                }
                                else if (item.CreationDate <= originalMaxDate)
                                {
                                    originalMaxDate = item.CreationDate;
                                    OriginalItem = item;
                                }
                                if (Counter == items.Count && originalMaxDate != long.MinValue)
                                {
                                    items.Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup).Where(j => j.CreationDate == originalMaxDate).FirstOrDefault().Checked = false;
                                }
                            }

                        }
                    }
                };
                bwScan.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs c) =>
                {
                    // items holds the same row objects the list shows, so Refresh is enough to
                    // display the new ticks.
                    btnSelectProcessing.IsEnabled = true;
                    lvFiles.Items.Refresh();
                    lvFiles.IsEnabled = true;
                    HideProgress(true);
                    // A move to bin is recorded in the transaction and saved before
                    // PerformMoveToBinAction runs, and the trial group limit is not checked on
                    // this path.
                    if (wzManger.UserAction == ActionSet.MOVETOBIN)
                    {
                        TWriter.ActionPerformed = ActionSet.MOVETOBIN.ToString();
                        TWriter.Save();
                        PerformMoveToBinAction(false);
                    }
                    else
                    {
                        int ZipSize = 0;
                        // Counts the groups with at least one ticked file, not the files: ticks in
                        // groups 1, 1 and 2 give 2.
                        ZipSize = lvFiles.Items.Cast<DuplicateFilesList>().Where(j => !j.IsGroup && j.Checked).GroupBy(x => x.GrpNumber).Count();
                        // A registered copy may process any number of groups. A trial copy may
                        // process only up to TRAIL_LIMIT_IN_GROUP groups, and beyond that the
                        // purchase dialog is shown instead.
                        if (AppManager.IsAppLocalRegistered() || AppManager.IsAppRegistered() || (AppManager.IsTrail() && ZipSize <= TRAIL_LIMIT_IN_GROUP))
                        {
                            // The choice, folder and backup flag are copied to locals on the UI
                            // thread before the worker reads them.
                            var userChoice = wzManger.UserAction;
                            try
                            {
                                using (BackgroundWorker bwProcessChecked = new BackgroundWorker())
                                {
                                    DuplicateFinder.Model.MethodResponse response = null;
                                    var foldername = wzManger.DestinationFolder.Trim();
                                    var isBackup = wzManger.IsBackupEnabled;
                                    // Runs the chosen action off the UI thread, and the completion
                                    // handler reads the response.
                                    bwProcessChecked.DoWork += (object w, DoWorkEventArgs d) =>
                                    {
                                        ShowProgress();
                                        if (userChoice == ActionSet.MOVETOFOLDER)
                                        {
                                            // FileMovePath is what btnRestore_Click later uses to
                                            // find the moved files.
                                            TWriter.ActionPerformed = ActionSet.MOVETOFOLDER.ToString();
                                            TWriter.FileMovePath = foldername;
                                            response = PerformMoveToFolderAction(foldername, TWriter.TransactionId);
                                        }
                                        else
                                        {
                                            // Any action other than a move is carried out as a
                                            // permanent delete, with a backup when the flag was
                                            // set.
                                            TWriter.ActionPerformed = ActionSet.PERMNANTDELETE.ToString();
                                            response = PerformPermanantDeleteAction(isBackup);
                                        }
                                        // The transaction is saved after the action whatever its
                                        // response, so a failed run still leaves a history record.
                                        TWriter.Save();
                                        HideProgress();
                                    };
                                    bwProcessChecked.RunWorkerCompleted += (object q, RunWorkerCompletedEventArgs f) =>
                                    {
                                        // A worker exception is shown, and nothing is added to the
                                        // group counter.
                                        if (f.Error != null)
                                        {
                                            HideProgress();
                                            SetFormActive();
                                            CustomMessageBox.Show(f.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                                            return;
                                        }
                                        else if (response != null && response.IsSuccess)
                                        {
                                            // For unregistered copies, the GroupHistory registry
                                            // counter grows by the number of groups just
                                            // processed: 12 plus 3 gives 15.
                                            if (!AppManager.IsAppLocalRegistered() && !AppManager.IsAppRegistered())
                                            {
                                                int total = Convert.ToInt32(Core.RegistryHelper.GetRegistryKeyValue("GroupHistory"));
                                                total += ZipSize;
                                                Core.RegistryHelper.SetRegistryKeyValue("GroupHistory", total);
                                            }
                                            SetFormActive();
                                            CustomMessageBox.Show("Operation performed successfully", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Information);
                                            return;

                                        }
                                        else
                                        {
                                            // A response that reports failure has its message
                                            // shown with an information icon.
                                            SetFormActive();
                                            CustomMessageBox.Show(response.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Information);
                                        }
                                        return;
                                    };
                                    bwProcessChecked.RunWorkerAsync();
                                }
                            }
                            catch (Exception ex)
                            {
                                SetFormActive();
                                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Hand);
                            }
                        }
                        else
                        {
                            // The modal panel is emptied so the purchase dialog replaces whatever
                            // it held.
                            pnlModelContent.Children.Clear();
                            // The trial limit is passed to the dialog, and the dialog's trial link
                            // is hidden.
                            PurchaseDialogue pd = new PurchaseDialogue("Trial Limitation ", Convert.ToInt32(TRAIL_LIMIT_IN_GROUP));
                            pd.Purchaselink.Click += new RoutedEventHandler(this.Purchaselink_Click);
                            pd.btnPurchase.Click += new RoutedEventHandler(this.btnPurchase_Click);
                            pd.Triallink.Visibility = Visibility.Hidden;
                            pd.btnClose.Click += new RoutedEventHandler(this.btnActionWizardClose_Click);
                            pnlModelContent.Children.Add(pd);
                            modalPresenter.ShowModalContent();
                        }

                    }
                };
                bwScan.RunWorkerAsync();
            }
        }

        private void btnGetSTCleaner_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(new ProcessStartInfo("https://play.google.com/store/apps/details?id=com.talranex.androidcleaner"));
        }
    }
}
