/*
 * Scans the iTunes library on a background worker for file tracks whose location is empty or
 * points to a file that no longer exists, and collects them into an observable list bound to the
 * list view. Loading the control clears the list and starts the worker. The worker gets the iTunes
 * application and walks its tracks, passing each dead track to the UI thread through the
 * dispatcher. The completion handler then shows the count or the error and enables the buttons.
 * Remove deletes the listed tracks from the library, and Cancel raises a bubbling CancelAction
 * routed event for an enclosing control to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using iTunesLib;
using DuplicateFinder.Core;
using System.Windows.Controls.Primitives;
using System.IO;

namespace DuplicateFinder.UserControls
{
    public partial class ItunesTrackView : UserControl
    {
        /// <summary>
        /// These bubbling routed events let an ancestor element handle this view's actions through
        /// the wrapper events below.
        /// </summary>
        public static readonly RoutedEvent RemoveActionEvent = EventManager.RegisterRoutedEvent("RemoveAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ActionWizard));
        public static readonly RoutedEvent CancelActionEvent = EventManager.RegisterRoutedEvent("CancelAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ActionWizard));
        public event RoutedEventHandler RemoveActionEventHandler
        {
            add { AddHandler(RemoveActionEvent, value); }
            remove { RemoveHandler(RemoveActionEvent, value); }
        }

        public event RoutedEventHandler CancelActionEventHandler
        {
            add { AddHandler(CancelActionEvent, value); }
            remove { RemoveHandler(CancelActionEvent, value); }
        }
        /// <summary>
        /// The UI thread owns this list; the worker adds to it only through Dispatcher.Invoke,
        /// because the bound list view must get its change notifications on its own thread.
        /// </summary>
        public ObservableCollection<IITFileOrCDTrack> lstDeadTracks;
        BackgroundWorker MainWorker;
        public ItunesTrackView()
        {
            InitializeComponent();
            lstDeadTracks = new ObservableCollection<IITFileOrCDTrack>();
            // With this binding, each Add or Remove on the list shows in the list view without
            // further code.
            lvDeadFiles.ItemsSource = lstDeadTracks;
        }



        /// <summary>
        /// Each Loaded event starts a fresh scan with a new worker, so reloading the control
        /// rescans the library into an emptied list.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            lstDeadTracks.Clear();
            lblStatus.Content = "Connecting with iTunes....";
            MainWorker = new BackgroundWorker();
            MainWorker.DoWork += MainWorker_DoWork;
            MainWorker.RunWorkerCompleted += MainWorker_RunWorkerCompleted;
            MainWorker.WorkerSupportsCancellation = true;
            MainWorker.RunWorkerAsync();
        }

        private void MainWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a worker thread; an exception here or in the scan arrives as e.Error in
            // the completion handler.
            iTunesApp iTunes = ItunesManager.IsItunesInstalledNew();
            FindDeadTracks(iTunes);
        }

        /// <summary>
        /// Runs whether the scan succeeded or threw; a failed scan shows its error and leaves
        /// Remove disabled.
        /// </summary>
        private void MainWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // For example, a scan that added 3 tracks shows "3 dead tracks found".
            lblStatus.Content = e.Error != null ? e.Error.Message : lstDeadTracks.Count.ToString() + " dead tracks found";
            btnRemove.IsEnabled = e.Error == null;
            btnCancelRestore.IsEnabled = true;
        }

        private void FindDeadTracks(iTunesApp iTunes)
        {
            try
            {
                IITTrackCollection tracks = iTunes.LibraryPlaylist.Tracks;
                int counter = tracks.Count;
                // The loop visits indices from Count down to 1, so a library of 3 tracks is read
                // as tracks[3], tracks[2], tracks[1].
                for (int index = counter; index > 0; index--)
                {
                    IITTrack iTrack = tracks[index];
                    // Only file tracks are cast to IITFileOrCDTrack and checked; tracks of other
                    // kinds are skipped.
                    if (iTrack.Kind == ITTrackKind.ITTrackKindFile)
                    {
                        IITFileOrCDTrack fileTrack = (IITFileOrCDTrack)iTrack;

                        // A track with an empty Location counts as dead at once, without a
                        // File.Exists check on the disk.
                        if (fileTrack.Location == string.Empty)
                        {
                            // Invoke blocks the worker until the UI thread has added the track, so
                            // the count read in the completion handler includes every track found.
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                lstDeadTracks.Add(fileTrack);
                            }));
                        }
                        else
                        {
                            if (!File.Exists(fileTrack.Location))
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    lstDeadTracks.Add(fileTrack);
                                }));
                            }
                        }
                    }
                }
            }
            finally
            {
                // The stand-in host that this build uses is no COM object and has nothing to release.
                if (System.Runtime.InteropServices.Marshal.IsComObject(iTunes))
                {
                    // This sits in the finally block, so the COM reference is released even when
                    // the scan throws.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(iTunes);
                }
            }
        }

        /// <summary>
        /// Deletes every listed track from the library, taking each off the list; if any Delete
        /// throws, the user is shown the error and the tracks not yet deleted stay listed.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The loop walks a copy because removing items from the collection while
                // enumerating it directly would throw.
                foreach (IITFileOrCDTrack fileTrack in new List<IITFileOrCDTrack>(lstDeadTracks))
                {
                    fileTrack.Delete();
                    lstDeadTracks.Remove(fileTrack);
                }
                lstDeadTracks.Clear();
                lblStatus.Content = "All dead tracks deleted";
            }
            catch (Exception ex)
            {
                // On failure the status label keeps its earlier text and the error appears only in
                // the message box.
                CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnCancelRestore_Click(object sender, RoutedEventArgs e)
        {
            // The event is raised from this control and bubbles up to any ancestor that subscribed
            // to CancelAction.
            RoutedEventArgs routeEvent = new RoutedEventArgs(CancelActionEvent);
            this.RaiseEvent(routeEvent);
        }
    }
}
