/*
 * Carries out the user's chosen action on the checked duplicate rows: move them to a folder, send
 * them to the Recycle Bin, or delete them permanently, with an optional zip backup before
 * deletion. The action wizard raises an event, and its handler checks the licence or trial group
 * limit. Folder moves and deletes then run on a BackgroundWorker, while the loading overlay is
 * updated through dispatcher calls. Each processed file row, and its group header row, is marked
 * ActionDone and unchecked, and the outcome is recorded in TWriter and the GroupHistory registry
 * counter. The same modal panel hosts every dialogue, so HandleMemoryLeak must unhook handlers
 * before the panel's content is replaced.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using DuplicateFinder.Core;
using DuplicateFinder.Model;
using DuplicateFinder.UserControls;
using DuplicateFinder.Extension;
using Ionic.Zip;
using Ionic.Zlib;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Markup;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Security.AccessControl;


namespace DuplicateFinder
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //<-----------------------Over All functions--------------->

        public void MarkActionDone()
        {
            // For every checked file row, also marks its group header (the row with IsGroup set
            // and the same GrpNumber) as done, so the group shows as handled even if only some of
            // its files were acted on. This touches list items, so it must run on the UI thread.
            foreach (DuplicateFilesList item in lvFiles.Items.Cast<DuplicateFilesList>())
            {
                if (item.Checked) //In UI
                {
                    // FirstOrDefault returns null when the list has no header for this group
                    // number, and the next line expects one to exist.
                    DuplicateFilesList group = lvFiles.Items.Cast<DuplicateFilesList>().Where(c => c.IsGroup && c.GrpNumber == item.GrpNumber).FirstOrDefault();
                    group.ActionDone = true;
                    item.ActionDone = true; //In UI
                    item.Checked = false; //In UI
                }
            }
        }



        protected virtual bool IsFileLocked(FileInfo file)
        {
            return false;
        }




        //<--------------------------Move Actions and Methods------------------------>

        public MethodResponse PerformMoveToFolderAction(string destination, string id)
        {
            MethodResponse methodResponse = new MethodResponse();

            // Parallel lists: entry i of donePath is the original location of the file now at
            // entry i of movedPath, and RestoreManager uses them to move files back.
            List<string> donePath = new List<string>();
            List<string> movedPath = new List<string>();

            // ShowProgressText is queued behind the ShowProgress call made in DoWork, and the
            // sleep gives the overlay time to paint the text before the moves begin.
            ShowProgressText("Moving the duplicate files. Please wait.");
            Thread.Sleep(500);

            int files_success = 0;
            int files_failed = 0;
            // Only checked file rows are moved. Group header rows are never moved, and files that
            // have already disappeared are skipped without counting as failures. This runs on the
            // worker, so the rows are read on the UI thread.
            foreach (DuplicateFilesList item in Dispatcher.Invoke(() => lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.IsGroup == false && j.Checked == true).ToList()))
            {
                if (File.Exists(item.FilePath))
                {
                    try
                    {
                        // The target name is worked out just before each move, so two selected
                        // files with the same name get different names in the destination.
                        string NewFileName_With_Path = GetFileNameWithColliosion(destination, item.FilePath);
                        File.Move(item.FilePath, NewFileName_With_Path);
                        item.ActionDone = true;
                        // The header row is looked up in lstCollection rather than lvFiles, and
                        // First throws if no header matches, which is caught below.
                        lstCollection.First(c => c.IsGroup && c.GrpNumber == item.GrpNumber).ActionDone = true;
                        item.Checked = false;
                        files_success += 1;

                        // Paths are added only after File.Move succeeds, so the restore record
                        // lists only files that were actually moved.
                        donePath.Add(item.FilePath);
                        movedPath.Add(NewFileName_With_Path);
                    }
                    catch (Exception ex)
                    {
                        files_failed += 1;
                    }
                }
            }


            // The restore record is written under the current transaction id even when nothing was
            // moved, in which case both lists are empty.
            RestoreManager rstrManager = new RestoreManager(id);
            rstrManager.createXml(DateTime.Now, donePath, movedPath);

            // Success is reported once the loop ends. Per-file errors are absorbed by the catch
            // above and show up only as files missing from the restore record.
            methodResponse.IsSuccess = true;
            return methodResponse;
        }




        /// <summary>
        /// Returns a path in newDirectory that no file uses yet. The counter is appended straight
        /// after the base name with no separator. Example: if report.txt and report1.txt already
        /// exist there, the loop tries report1.txt and then report2.txt, and returns the latter.
        /// </summary>
        private static string GetFileNameWithColliosion(string newDirectory, string filePath)
        {
            string newFileName = Path.GetFileName(filePath);
            string newPath = Path.Combine(newDirectory, newFileName);
            //get the name part only
            var newFileNameWithoutExtension = Path.GetFileNameWithoutExtension(newFileName);
            //get the extension part. e.g ".txt"
            var newFileExtensionPath = Path.GetExtension(newFileName);
            //start suffixing from (1)

            int suffixCount = 0;
            //check if file exist to break the loop
            while (File.Exists(newPath))
            {
                // The counter grows until File.Exists returns false, so existing files are never
                // overwritten. This check only sees files present at the moment it runs.
                suffixCount++;
                //change the new file name. insert a suffix at the end 
                var NewMyFile = newFileNameWithoutExtension + suffixCount + newFileExtensionPath;

                newPath = Path.Combine(newDirectory, NewMyFile);
            }

            return newPath;
        }


        /// <summary>
        /// Runs synchronously on the UI thread from the wizard. Sends checked files to the Recycle
        /// Bin through cFile.MoveFilesToTrash, after an optional zip backup.
        /// </summary>
        public void PerformMoveToBinAction(bool IsBackUpEnable)
        {
            if (IsBackUpEnable)
            {
                BackUpFilesBeforeDelete(ActionSet.MOVETOBIN);
            }

            int ZipSize = 0;
            List<string> selectedPath = new List<string>();
            // ZipSize counts distinct groups with at least one checked file, not files. Example:
            // three checked files in groups 4, 4 and 7 give 2. This is the unit the trial limit is
            // measured in.
            ZipSize = lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.IsGroup == false && j.Checked == true).GroupBy(x => x.GrpNumber).Count();

            // A local or online registration allows any number of groups. A trial allows the
            // action only while the group count is within TRAIL_LIMIT_IN_GROUP, and otherwise the
            // purchase dialogue is shown.
            if (AppManager.IsAppLocalRegistered() || AppManager.IsAppRegistered() || (AppManager.IsTrail() && (ZipSize <= this.TRAIL_LIMIT_IN_GROUP))) //wi6_1150
            {
                // The message starts as success and is only replaced when the trash call reports a
                // non-zero result, so an empty selection also reports success.
                string message = "Operation performed successfully";
                ShowProgress();
                foreach (DuplicateFilesList item in lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.IsGroup == false && j.Checked == true))
                {
                    // Files whose path already lies inside a $Recycle.Bin folder are left out,
                    // since they are already in the bin.
                    if (!item.FilePath.Contains("$Recycle.Bin"))
                    {
                        selectedPath.Add(item.FilePath);
                    }
                }
                if (selectedPath.Count > 0)
                {
                    // A return value of 0 means success. Only then is the GroupHistory counter
                    // raised and the rows marked done.
                    if (cFile.MoveFilesToTrash(selectedPath, IntPtr.Zero) == 0)
                    {
                        int totalMarkedGrp;
                        // GroupHistory is a running total in the registry of groups processed,
                        // raised here by the number of groups in this action.
                        totalMarkedGrp = Convert.ToInt32(RegistryHelper.GetRegistryKeyValue("GroupHistory"));
                        totalMarkedGrp = totalMarkedGrp + ZipSize;
                        RegistryHelper.SetRegistryKeyValue("GroupHistory", totalMarkedGrp);

                        MarkActionDone();
                    }
                    else
                    {
                        message = "The files could not be moved to the Recycle Bin.";
                    }
                }
                HideProgress();
                SetFormActive();

                CustomMessageBox.Show(message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
            else
            {
                // The panel is cleared before the purchase dialogue is added, because the modal
                // helpers always treat child 0 as the current dialogue.
                pnlModelContent.Children.Clear();
                PurchaseDialogue purchase = new PurchaseDialogue("Trial Limitation ", Convert.ToInt32(this.TRAIL_LIMIT_IN_GROUP)); //wi6_1150



                // These handlers are removed again by HandleMemoryLeak when the dialogue closes.
                purchase.Purchaselink.Click += Purchaselink_Click;
                purchase.btnPurchase.Click += btnPurchase_Click;
                purchase.Triallink.Visibility = Visibility.Hidden;
                purchase.btnClose.Click += btnActionWizardClose_Click;
                this.pnlModelContent.Children.Add((UIElement)purchase);
                modalPresenter.ShowModalContent();
            }
        }
        //<--------------------------Delete Actions and Methods------------------------>

        public MethodResponse PerformPermanantDeleteAction(bool IsBackUpEnable)
        {
            MethodResponse methodResponse = new MethodResponse();
            ulong OriginalSize = 0;

            // Each progress text is queued to the UI thread and followed by a short sleep so the
            // overlay shows it before the next step.
            ShowProgressText("Preparing for deletion. Please wait.");
            Thread.Sleep(500);

            if (IsBackUpEnable)
            {
                ShowProgressText("Backing up data. Please wait.");
                Thread.Sleep(500);

                // A failed backup stops the whole action before any file is deleted, and its
                // message is shown to the user by the worker's completion handler.
                if (BackUpFilesBeforeDelete(ActionSet.PERMNANTDELETE) == false)
                {
                    methodResponse.IsSuccess = false;
                    methodResponse.Message = "Low disk space for backup. Please free up some space or change the backup path from Settings";
                    return methodResponse;
                }

            }

            ShowProgressText("Deleting duplicate data. Please wait.");
            Thread.Sleep(500);
            int files_success = 0;
            int files_failed = 0;
            // The checked rows are copied into a list on the UI thread, because lvFiles cannot be
            // read from this worker thread.
            foreach (DuplicateFilesList item in Dispatcher.Invoke(() => lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.IsGroup == false && j.Checked == true).ToList()))
            {
                if (File.Exists(item.FilePath))
                {
                    try
                    {
                        // Attributes are reset to Normal first, because File.Delete throws on a
                        // read-only file.
                        File.SetAttributes(item.FilePath, FileAttributes.Normal);
                        File.Delete(item.FilePath);
                        // Only files that were deleted count toward the freed size.
                        OriginalSize += (ulong)item.SizeLong;
                        item.ActionDone = true;
                        lstCollection.First(c => c.IsGroup && c.GrpNumber == item.GrpNumber).ActionDone = true;
                        item.Checked = false;
                        files_success += 1;
                    }
                    catch (Exception ex)
                    {
                        files_failed += 1;
                    }
                }
            }

            // The count and the total size formatted with GetFormatedSize are written to the
            // transaction record and saved. Failed files count toward neither.
            TWriter.deletedFilesCount = files_success.ToString();
            TWriter.deletedFilesSize = Misc.GetFormatedSize(Convert.ToDecimal(OriginalSize), 3, true);
            TWriter.Save();

            methodResponse.IsSuccess = true;
            return methodResponse;
        }

        /// <summary>
        /// Adds every checked file to BackUp.zip in this transaction's history folder and writes a
        /// matching line to BackUplog.txt for restore. Returns false when the drive lacks space for
        /// the archive and true once it is saved.
        /// </summary>
        public bool BackUpFilesBeforeDelete(ActionSet action)
        {
            // HasBackUp is set before any work, so it stays true even when this method returns
            // false or throws.
            TWriter.HasBackUp = true;
            Functions.CreateAppDataFolder();
            string dataFolder = Functions.CreateAppDataHistoryFolder(TWriter.TransactionId);

            ZipFile zip;
            ulong OriginalSize = 0;
            bool IsNewZipFile = false;
            bool IsBackUPSuccess = false;
            // The first backup in a transaction builds a new archive, and later ones in the same
            // transaction add to the existing zip.
            if (File.Exists(dataFolder + "\\BackUp.zip") == false)
            {
                zip = new ZipFile();
                IsNewZipFile = true;

                try
                {
                    //Create Log file for restore
                    string filePath = System.IO.Path.Combine(dataFolder, "BackUplog.txt");
                    if (!File.Exists(filePath))
                    {
                        File.Create(filePath).Dispose();
                    }

                    // StreamWriter on a path overwrites the file, so a new archive starts with a
                    // fresh log that matches its entries.
                    using (TextWriter tw = new StreamWriter(filePath))
                    {
                        foreach (DuplicateFilesList item in Dispatcher.Invoke(() => lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.IsGroup == false && j.Checked == true).ToList()))
                        {
                            // A new GUID is appended to each entry name, so files with the same
                            // name from different folders do not clash inside the archive.
                            string rndstring = Guid.NewGuid().ToString();
                            string destinationPath = System.IO.Path.Combine(dataFolder + "\\BackUp", System.IO.Path.GetFileName(item.FilePath) + "_" + rndstring);

                            OriginalSize += (ulong)item.SizeLong;
                            // Each entry is stored under its file name plus GUID with no folder
                            // part, and the log line pairs the original full path with that name
                            // inside the BackUp folder.
                            zip.AddFile(item.FilePath).FileName = System.IO.Path.GetFileName(item.FilePath) + "_" + rndstring;
                            // Log format: original path, then "||", then the backup path, one file
                            // per line.
                            tw.WriteLine(item.FilePath + "||" + destinationPath);
                        }
                    }
                    zip.CompressionLevel = CompressionLevel.BestCompression;
                    // Zip64 is turned on only when needed, for archives over the classic zip size
                    // or entry limits.
                    zip.UseZip64WhenSaving = Zip64Option.AsNecessary;
                }
                catch
                {
                    // The zip stays open for the save below and is disposed here only on failure.
                    zip.Dispose();
                    throw;
                }


            }
            else
            {
                // Opening the existing archive lets the save below rewrite it with both the old
                // and the new entries.
                zip = new ZipFile(dataFolder + "\\BackUp.zip");
                try
                {
                    IsNewZipFile = false;

                    string filePath = System.IO.Path.Combine(dataFolder, "BackUplog.txt");
                    FileStream file;
                    if (!File.Exists(filePath))
                    {
                        file = new FileStream(filePath, FileMode.Create, System.IO.FileAccess.Write);
                    }
                    else
                    {
                        // Append mode keeps earlier log lines, so the log keeps matching the
                        // entries already in the archive.
                        file = new FileStream(filePath, FileMode.Append, System.IO.FileAccess.Write);
                    }

                    // Closing the writer closes the file stream with it.
                    using (TextWriter tw = new StreamWriter(file))
                    {
                        foreach (DuplicateFilesList item in Dispatcher.Invoke(() => lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.IsGroup == false && j.Checked == true).ToList()))
                        {
                            string rndstring = Guid.NewGuid().ToString();
                            string destinationPath = System.IO.Path.Combine(dataFolder + "\\BackUp", System.IO.Path.GetFileName(item.FilePath) + "_" + rndstring);

                            OriginalSize += (ulong)item.SizeLong;
                            zip.AddFile(item.FilePath).FileName = System.IO.Path.GetFileName(item.FilePath) + "_" + rndstring;
                            tw.WriteLine(item.FilePath + "||" + destinationPath);
                        }
                    }
                    zip.CompressionLevel = CompressionLevel.BestCompression;
                }
                catch
                {
                    zip.Dispose();
                    throw;
                }

            }
            if (IsNewZipFile)
            {
                // The check compares free space with the uncompressed total, which is an upper
                // bound on the compressed size. Entries are only read from disk when Save runs.
                if (Functions.GetDriveAvaiableSpace(dataFolder) > OriginalSize)
                {
                    IsBackUPSuccess = true;
                    zip.Save(dataFolder + "\\BackUp.zip");
                }
                else
                {
                    // The log lines written above stay on disk even when the space check fails and
                    // nothing is saved.
                    IsBackUPSuccess = false;
                }
            }
            else
            {
                // Saving an existing archive rewrites it, so its current size is added to the
                // need. Example: 300 MB of new files and a 200 MB zip need more than 500 MB free.
                OriginalSize = OriginalSize + (ulong)new FileInfo(dataFolder + "\\BackUp.zip").Length;
                if (Functions.GetDriveAvaiableSpace(dataFolder) > OriginalSize)
                {
                    IsBackUPSuccess = true;
                    zip.Save();
                }
                else
                {
                    IsBackUPSuccess = false;
                }
            }
            // Disposed on both outcomes. Past this point the zip is only read through FileInfo.
            zip.Dispose();

            if (IsBackUPSuccess)
            {
                TWriter.BackupPath = dataFolder + "\\BackUp.zip";
                // The size is read from the saved file, so it reflects the compressed archive and
                // not the original files.
                TWriter.BackUPSize = Misc.GetFormatedSize(Convert.ToDecimal(new FileInfo(dataFolder + "\\BackUp.zip").Length), 3, true);
                TWriter.Save();
            }
            else
            {
                return false;
            }

            return true;
        }



        /// <summary>
        /// Stops playback and clears Source so the media element lets go of the file it had open
        /// before files are moved or deleted.
        /// </summary>
        private void ResetMediaElement()
        {
            McMediaElement.Stop();
            McMediaElement.Source = null;
        }

        //<----------------------------Button Click Start------------------>

        private void btnSelectProcessing_Click(object sender, RoutedEventArgs e)
        {
            // An expired installation sees only the expiry screen and never opens the action
            // wizard.
            if (AppSettings.Settings.Default.SoftwareExpired)
            {
                expireSoftwareScreen();
                return;
            }

            pnlModelContent.Children.Clear();

            ActionWizard actionWizard = new ActionWizard();
            // Every handler attached here has a matching removal in HandleMemoryLeak, keyed on the
            // ActionWizard type.
            actionWizard.btnCancelSettings.Click += new RoutedEventHandler(this.btnCancelSettings_Click);
            actionWizard.btnClose.Click += new RoutedEventHandler(this.btnActionWizardClose_Click);

            actionWizard.ProcessActionEventHandler += new RoutedEventHandler(this.wizard_ProcessActionEventHandler);
            actionWizard.MoveToBinEventHandler += new RoutedEventHandler(this.wizard_MoveToBinEventHandler);

            this.pnlModelContent.Children.Add(actionWizard);
            modalPresenter.ShowModalContent();
        }

        private void wizard_MoveToBinEventHandler(object sender, RoutedEventArgs e)
        {
            // Assumes the wizard is still the only child of the modal panel, since it raised this
            // event.
            ActionWizard window = (ActionWizard)this.pnlModelContent.Children[0];
            ResetMediaElement();
            if (window.UserSelectedAction == ActionSet.MOVETOBIN)
            {
                // The action is recorded and saved before the files are moved, so it is stored
                // even if the move fails later.
                TWriter.ActionPerformed = ActionSet.MOVETOBIN.ToString();
                TWriter.Save();

                // False skips the zip backup, because files in the Recycle Bin can still be
                // recovered from there.
                this.PerformMoveToBinAction(false); //BackUp Fase since Move to Bin action is done
            }
        }




        /// <summary>
        /// Safe to call from the worker thread. The work is queued to the UI thread at Background
        /// priority, where it closes any open dialogue and shows the shared Loading control with
        /// empty text.
        /// </summary>
        private void ShowProgress()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
        {

            this.modalPresenter.HideModalContent();

            //Before Opening Check for memory leaks
            HandleMemoryLeak();
            //Clean Resources
            this.pnlModelContent.Children.Clear();
            // One Loading instance is created once and reused every time the overlay is shown.
            if (loading == null)
            {
                loading = new Loading();
            }
            loading.SetLoadingText("");
            this.pnlModelContent.Children.Add(loading);
            this.modalPresenter.ShowModalContent();
        }), DispatcherPriority.Background);
        }

        /// <summary>
        /// Queued at the same priority as ShowProgress, so it runs after it and finds Loading at
        /// child 0. The cast throws if another dialogue is there.
        /// </summary>
        private void ShowProgressText(String text)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
        {
            loading = (Loading)this.pnlModelContent.Children[0];
            loading.SetLoadingText(text);
        }), DispatcherPriority.Background);
        }





        /// <summary>
        /// A synchronous version of ShowProgress for callers already on the UI thread. The
        /// parameter only selects this overload.
        /// </summary>
        private void ShowProgress(bool New)
        {

            //Before Opening Check for memory leaks
            HandleMemoryLeak();
            //Clean Resources
            this.pnlModelContent.Children.Clear();
            if (loading == null)
            {
                loading = new Loading();
            }
            loading.SetLoadingText("");
            this.pnlModelContent.Children.Add(loading);
            this.modalPresenter.ShowModalContent();

        }

        /// <summary>
        /// Queued like ShowProgress, so a hide requested from the worker runs after the progress
        /// updates already queued.
        /// </summary>
        private void HideProgress()
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
        {
            //Before Closing Check for memory leaks
            HandleMemoryLeak();
            this.modalPresenter.HideModalContent();
        }), DispatcherPriority.Background);
        }

        /// <summary>
        /// A synchronous version of HideProgress for callers already on the UI thread.
        /// </summary>
        private void HideProgress(bool New)
        {
            //Before Closing Check for memory leaks
            HandleMemoryLeak();
            modalPresenter.HideModalContent();
        }

        private void btnClearResult_Click(object sender, RoutedEventArgs e)
        {
            // Clearing results is left to DisableUI with true.
            DisableUI(true);
        }



        private void btnCancelSettings_Click(object sender, RoutedEventArgs e)
        {
            //Before Closing Check for memory leaks
            HandleMemoryLeak();
            this.modalPresenter.HideModalContent();
        }
        /// <summary>
        /// Before the modal panel's content is replaced or hidden, removes the handlers this window
        /// attached to the current dialogue, matched on its exact type, and then removes the
        /// dialogue. This stops the panel from keeping closed dialogues alive. Only child 0 is
        /// inspected.
        /// </summary>
        private void HandleMemoryLeak()
        {
            if (this.pnlModelContent.Children.Count > 0)
            {
                var control = (UserControl)this.pnlModelContent.Children[0];
                if (control != null)
                {
                    // Closing the register dialogue also refreshes the cloud tab text, since
                    // registration can change what it shows.
                    if (control.GetType() == typeof(RegisterView))
                    {
                        (control as RegisterView).btnClose.Click -= new RoutedEventHandler(this.btnActionWizardClose_Click);
                        (control as RegisterView).RegisterActionEventHandler -= new RoutedEventHandler(this.regView_RegisterActionEventHandler);

                        //Refresh the count on cloud tab after register
                        this.SetCloudTabText();
                    }
                    if (control.GetType() == typeof(PurchaseDialogue))
                    {
                        (control as PurchaseDialogue).Purchaselink.Click -= new RoutedEventHandler(this.Purchaselink_Click);
                        (control as PurchaseDialogue).btnPurchase.Click -= new RoutedEventHandler(this.btnPurchase_Click);
                        (control as PurchaseDialogue).btnClose.Click -= new RoutedEventHandler(this.btnActionWizardClose_Click);
                    }
                    if (control.GetType() == typeof(RestoreView))
                    {
                        (control as RestoreView).btnClose.Click -= new RoutedEventHandler(this.btnActionWizardClose_Click);
                        (control as RestoreView).btnCancelRestore.Click -= new RoutedEventHandler(this.btnCancelSettings_Click);
                        (control as RestoreView).btnRestoreDone.Click -= new RoutedEventHandler(this.btnRestoreDone_Click);
                    }
                    if (control.GetType() == typeof(ActionCloudWizard))
                    {
                        (control as ActionCloudWizard).btnCancelSettings.Click -= new RoutedEventHandler(this.btnCancelSettings_Click);
                        (control as ActionCloudWizard).btnClose.Click -= new RoutedEventHandler(this.btnActionWizardClose_Click);
                    }
                    if (control.GetType() == typeof(InfoDialogue))
                    {
                        (control as InfoDialogue).InfoDialogueActionEventHandler -= new RoutedEventHandler(this.infoDialogue_InfoDialogueActionEventHandler);
                        (control as InfoDialogue).btnClose.Click -= new RoutedEventHandler(this.btnActionWizardClose_Click);
                    }
                    if (control.GetType() == typeof(ActionWizard))
                    {
                        (control as ActionWizard).btnCancelSettings.Click -= new RoutedEventHandler(this.btnCancelSettings_Click);
                        (control as ActionWizard).btnClose.Click -= new RoutedEventHandler(this.btnActionWizardClose_Click);
                        (control as ActionWizard).ProcessActionEventHandler -= new RoutedEventHandler(this.wizard_ProcessActionEventHandler);
                        (control as ActionWizard).MoveToBinEventHandler -= new RoutedEventHandler(this.wizard_MoveToBinEventHandler);
                    }
                    //Remove from Memory
                    this.pnlModelContent.Children.Remove(control);
                    // Clearing the local has no effect outside this method. The panel's Children
                    // collection held the only other reference seen here.
                    control = null;
                }

            }
        }

        /// <summary>
        /// Shared by the close buttons of all dialogues, so it clean up whichever one is open.
        /// </summary>
        private void btnActionWizardClose_Click(object sender, RoutedEventArgs e)
        {
            //Before Closing Check for memory leaks
            HandleMemoryLeak();
            this.modalPresenter.HideModalContent();
        }

        /// <summary>
        /// Handles Process in the wizard for Move to Folder and Permanent Delete. Any choice other
        /// than Move to Folder goes down the delete path.
        /// </summary>
        private void wizard_ProcessActionEventHandler(object sender, RoutedEventArgs e)
        {
            ActionWizard window = (ActionWizard)this.pnlModelContent.Children[0];
            ActionSet userChoice = window.UserSelectedAction;
            ResetMediaElement();
            try
            {
                //Check whether user has enough trail in hand
                int ZipSize = 0;
                // Groups are counted on the UI thread before the worker starts, and the completion
                // handler reuses this count to raise GroupHistory.
                ZipSize = lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.IsGroup == false && j.Checked == true).GroupBy(x => x.GrpNumber).Count();

                if (AppManager.IsAppLocalRegistered() || AppManager.IsAppRegistered() || (AppManager.IsTrail() && ZipSize <= this.TRAIL_LIMIT_IN_GROUP)) //wi6_1150
                {
                    using (BackgroundWorker Worker = new BackgroundWorker())
                    {
                        MethodResponse response = null;

                        // The folder name and backup setting are read here on the UI thread,
                        // because the DoWork lambda runs on a worker thread and cannot touch the
                        // wizard's controls.
                        string foldername = window.txtFolderName.Text.Trim();
                        bool isBackup = AppSettings.Settings.Default.IsBackUpEnable;
                        if (userChoice == ActionSet.MOVETOFOLDER)
                        {
                            if (window.txtFolderName.Text.Trim() == string.Empty)
                            {
                                window.lblMoveError.Visibility = Visibility.Visible;
                                // An empty folder name only shows the inline error. Returning here
                                // means no worker is started.
                                return;
                            }
                            else
                                window.lblMoveError.Visibility = Visibility.Hidden;
                        }


                        Worker.DoWork += (s, d) =>
                        {
                            // Overlay calls inside DoWork go through the dispatcher, and the
                            // perform methods use Dispatcher.Invoke to read the list.
                            ShowProgress();

                            if (userChoice == ActionSet.MOVETOFOLDER)
                            {
                                this.TWriter.ActionPerformed = ActionSet.MOVETOFOLDER.ToString();
                                // FileMovePath is stored in the transaction before the move runs.
                                this.TWriter.FileMovePath = foldername;
                                response = this.PerformMoveToFolderAction(foldername, TWriter.TransactionId);
                            }
                            else
                            {
                                this.TWriter.ActionPerformed = ActionSet.PERMNANTDELETE.ToString();
                                response = PerformPermanantDeleteAction(isBackup);
                            }

                            // One save after either action keeps the action type and results
                            // written so far in the transaction record.
                            TWriter.Save();

                            HideProgress();
                        };

                        // Runs on the UI thread. c.Error holds any exception thrown in DoWork, and
                        // in that case response may still be null.
                        Worker.RunWorkerCompleted += (s, c) =>
                        {
                            if (c.Error != null)
                            {
                                HideProgress();
                                SetFormActive();
                                CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            else
                            {
                                if (response != null && response.IsSuccess)
                                {
                                    // Only unregistered copies add to the GroupHistory counter
                                    // here, for the trial limit.
                                    if ((AppManager.IsAppLocalRegistered() == false) && (AppManager.IsAppRegistered() == false)) //wi6_977
                                    {
                                        int totalMarkedGrpInLit;
                                        totalMarkedGrpInLit = Convert.ToInt32(RegistryHelper.GetRegistryKeyValue("GroupHistory"));
                                        totalMarkedGrpInLit = totalMarkedGrpInLit + ZipSize;
                                        RegistryHelper.SetRegistryKeyValue("GroupHistory", totalMarkedGrpInLit);
                                    }

                                    SetFormActive();
                                    CustomMessageBox.Show("Operation performed successfully", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }
                                else
                                {
                                    SetFormActive();
                                    // A non-success response carries its own message, for example
                                    // the low-disk-space text from the delete path.
                                    CustomMessageBox.Show(response.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                                }

                            }
                        };
                        Worker.RunWorkerAsync();
                    }
                }
                else
                {
                    // Over the trial limit, the wizard is replaced with the purchase dialogue,
                    // wired the same way as in PerformMoveToBinAction.
                    pnlModelContent.Children.Clear();
                    PurchaseDialogue purchase = new PurchaseDialogue("Trial Limitation ", Convert.ToInt32(this.TRAIL_LIMIT_IN_GROUP)); //wi6_1150



                    purchase.Purchaselink.Click += Purchaselink_Click;
                    purchase.btnPurchase.Click += btnPurchase_Click;
                    purchase.Triallink.Visibility = Visibility.Hidden;
                    purchase.btnClose.Click += btnActionWizardClose_Click;
                    pnlModelContent.Children.Add(purchase);
                    modalPresenter.ShowModalContent();
                }
            }
            catch (Exception ex)
            {
                // Errors raised before the worker starts end up here. The dialogue is unhooked
                // first, so the error box is not left behind an open modal.
                HandleMemoryLeak();
                HideProgress();
                SetFormActive();
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void chkIncludeAllType_Checked(object sender, RoutedEventArgs e)
        {
            // Choosing "all types" unchecks each specific category box. Each box is checked for
            // null because this handler can run while the window is still being built, before the
            // later fields are set.
            if (((RadioButton)sender).IsChecked.Value)
            {
                if (chkArchieves != null)
                {
                    chkArchieves.IsChecked = false;
                }
                if (chkDocument != null)
                {
                    chkDocument.IsChecked = false;
                }
                if (chkMusic != null)
                {
                    chkMusic.IsChecked = false;
                }
                if (chkPictures != null)
                {
                    chkPictures.IsChecked = false;
                }
                if (chkVideo != null)
                {
                    chkVideo.IsChecked = false;
                }
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as list views, so only
            // changes whose source is the tab control named tabMain are handled.
            if (e.Source is TabControl && (e.Source as TabControl).Name == "tabMain")
            {
                if (History != null && History.IsSelected)
                {
                    McMediaElement.Stop();
                    LoadHistory();
                    // The first backup is selected and its details loaded only when the list has
                    // items and already had a selection.
                    if (lvBackUps.Items.Count > 0 && lvBackUps.SelectedIndex > -1)
                    {
                        lvBackUps.SelectedIndex = 0;
                        LoadHistoryDetails();
                    }
                }
                if (About != null && About.IsSelected)
                {
                    McMediaElement.Stop();
                    try
                    {
                        // Registered copies show the stored email and key as read-only text
                        // without a border. Unregistered copies just disable both boxes.
                        if (AppManager.IsAppLocalRegistered() || AppManager.IsAppRegistered())
                        {
                            txtRegEmail.IsEnabled = false;
                            txtRegEmail.BorderThickness = new Thickness(0);
                            txtRegEmail.Text = Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredEmail"));
                            txtRegKey.IsEnabled = false;
                            txtRegKey.BorderThickness = new Thickness(0);
                            txtRegKey.Text = Convert.ToString(RegistryHelper.GetRegistryKeyValue("RegisteredKey"));


                        }
                        else
                        {
                            txtRegEmail.IsEnabled = false;
                            txtRegKey.IsEnabled = false;
                        }

                        //Get version
                        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
                        txtVersion.Text = versionInfo.FileVersion;
                    }
                    catch (Exception ex)
                    {
                        CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }
    }
}
