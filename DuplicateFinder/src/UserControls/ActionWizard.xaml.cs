/*
 * A WPF control that walks the user through choosing what to do with found duplicates. Its buttons
 * switch between canvases by visibility, record the choice in UserSelectedAction, and raise
 * bubbling routed events that an ancestor handles. Picking the recycle bin raises MoveToBinEvent
 * at once. Picking a folder or permanent deletion only opens a further view, whose process button
 * raises ProcessActionEvent. Handlers learn which action to run by reading UserSelectedAction,
 * because neither event carries data.
 */
using System.Management;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.WindowsAPICodePack.Dialogs;
using DuplicateFinder.Core;
namespace DuplicateFinder.UserControls
{
    public partial class ActionWizard : UserControl
    {
        /// <summary>
        /// Bubbling routed event, registered under the name "BinEvent", so any ancestor element can
        /// handle the recycle-bin choice.
        /// </summary>
        public static readonly RoutedEvent MoveToBinEvent = EventManager.RegisterRoutedEvent("BinEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ActionWizard));
        public static readonly RoutedEvent ProcessActionEvent = EventManager.RegisterRoutedEvent("ProcessAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ActionWizard));
        /// <summary>
        /// Set by the buttons before any event is raised, so a handler of either routed event reads
        /// the current choice here.
        /// </summary>
        public ActionSet UserSelectedAction;
        /// <summary>
        /// CLR wrapper that lets code subscribe with += to the routed event.
        /// </summary>
        public event RoutedEventHandler MoveToBinEventHandler
        {
            add
            {
                AddHandler(MoveToBinEvent, value);
            }
            remove
            {
                RemoveHandler(MoveToBinEvent, value);
            }
        }
        public event RoutedEventHandler ProcessActionEventHandler
        {
            add
            {
                AddHandler(ProcessActionEvent, value);
            }
            remove
            {
                RemoveHandler(ProcessActionEvent, value);
            }
        }
        public ActionWizard()
        {
            InitializeComponent();
        }

        private void btnBrowsePath_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new CommonOpenFileDialog();
            dlg.IsFolderPicker = true;
            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                txtFolderName.Text = dlg.FileName + @"";
            }
        }

        /// <summary>
        /// Only switches views and records the choice; nothing is processed until the process
        /// button raises ProcessActionEvent.
        /// </summary>
        private void btnMoveToFolder_Click(object sender, RoutedEventArgs e)
        {
            cvsUserActionView.Visibility = System.Windows.Visibility.Hidden;
            cvsMoveToFolderView.Visibility = System.Windows.Visibility.Visible;
            cvsActionBar.Visibility = System.Windows.Visibility.Visible;
            UserSelectedAction = ActionSet.MOVETOFOLDER;
        }

        private void btnMoveToRecycleBin_Click(object sender, RoutedEventArgs e)
        {                    
            // Assigned before RaiseEvent, so handlers already see MOVETOBIN when the event reaches
            // them.
            UserSelectedAction = ActionSet.MOVETOBIN;
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ActionWizard.MoveToBinEvent);
            RaiseEvent(newEventArgs);          
        }

        private void btnProcessAction_Click(object sender, RoutedEventArgs e)
        {
            // The event carries no payload, so the handler must act on UserSelectedAction as set
            // by the earlier view.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(ActionWizard.ProcessActionEvent);
            RaiseEvent(newEventArgs);  
        }

        /// <summary>
        /// Returns to the first view, hides every sub-view and the action bar, and clears the
        /// choice.
        /// </summary>
        private void btnBackTo_Click(object sender, RoutedEventArgs e)
        {
            cvsUserActionView.Visibility = System.Windows.Visibility.Visible;
            cvsMoveToFolderView.Visibility = System.Windows.Visibility.Hidden;           
            cvsRestoreView.Visibility = System.Windows.Visibility.Hidden;
            cvsActionBar.Visibility = System.Windows.Visibility.Hidden;
            UserSelectedAction = ActionSet.NOACTION;
        }

        private void btnPermanantDel_Click(object sender, RoutedEventArgs e)
        {
            cvsUserActionView.Visibility = System.Windows.Visibility.Hidden;
            cvsRestoreView.Visibility = System.Windows.Visibility.Visible;
            cvsActionBar.Visibility = System.Windows.Visibility.Visible;
            txtProcessAction.Text = "Continue";
            // The backup warning is written only when backup is enabled; otherwise txtbacklbl
            // keeps whatever text it already had.
            if (DuplicateFinder.AppSettings.Settings.Default.IsBackUpEnable)
            {
                txtbacklbl.Text = "Attention! You have chosen to delete the duplicate files with the Backup feature turned on. Please note that processing files with the Backup option enabled might take a while to conclude.";
            }

            Canvas.SetLeft(txtProcessAction, 15);
            UserSelectedAction = ActionSet.PERMNANTDELETE;
        }

        /// <summary>
        /// Calls the WMI SystemRestore class in root\default on the local machine. The description
        /// gets the current tick count appended, so each restore point is named differently. The
        /// call's output object is not inspected.
        /// </summary>
        void CreateRestorePoint()
        {
            ManagementScope nms = new ManagementScope("\\\\localhost\\root\\default");
            ManagementPath nmp = new ManagementPath("SystemRestore");
            ObjectGetOptions ogo = new ObjectGetOptions();
            ManagementClass mgc = new ManagementClass(nms, nmp, ogo);
            ManagementBaseObject inParams = mgc.GetMethodParameters("CreateRestorePoint");
            inParams["Description"] = "DuplicateFinder" + DateTime.Now.Ticks.ToString();
            inParams["RestorePointType"] = 12;
            inParams["EventType"] = 100;
            ManagementBaseObject mboutput = mgc.InvokeMethod("CreateRestorePoint", inParams, null);
        }
    }
}
