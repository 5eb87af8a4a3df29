/*
 * Drives the quick-fix dialogs inside the main window's modal presenter. The summary dialog's fix
 * button swaps in the action dialog on the same panel, keeping the modal layer up. Choosing an
 * action copies the choice, the destination folder and the backup setting into public fields
 * before OnProcess is raised, so listeners read the result from the sender's fields. Every close
 * button clears the panel and hides the modal layer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DuplicateFinder.AppSettings;
using DuplicateFinder.UserControls;
using Settings = DuplicateFinder.AppSettings.Settings;

namespace DuplicateFinder.Core
{
    /// <summary>
    /// The quick-fix wizard: QuickScanWizard shows the scan's figures, "Fix Now" leads to the
    /// ActionWizard's choice of action, and OnProcess hands that choice to the window.
    /// </summary>
    public class WizardManager
    {
        private readonly ModalContentPresenter presenter;
        /// <summary>
        /// Holds one dialog at a time; Show clears it before adding the next.
        /// </summary>
        private readonly StackPanel panel;

        public event EventHandler OnProcess;

        /// <summary>
        /// Filled by Action_Chosen just before OnProcess is raised, and kept until the next choice.
        /// </summary>
        public ActionSet UserAction;
        public string DestinationFolder = string.Empty;
        public bool IsBackupEnabled;
        /// <summary>
        /// Read by the main window: when true the newest file of each group is kept, otherwise the
        /// oldest.
        /// </summary>
        public bool IsHoldNewFiles;

        public WizardManager(ModalContentPresenter presenter, StackPanel panel)
        {
            this.presenter = presenter;
            this.panel = panel;
        }

        public void LuanchWizard(string duplicateFileCount, string totalScannedFiles, string memoryUsed, string memoryUsedInBytes)
        {
            QuickScanWizard wizard = new QuickScanWizard(duplicateFileCount, totalScannedFiles, memoryUsed, memoryUsedInBytes);
            // Both close buttons of the summary dialog just dismiss it.
            wizard.btnClose.Click += Close_Click;
            wizard.btnQfixClose.Click += Close_Click;
            wizard.btnQfix.Click += Fix_Click;
            Show(wizard);
        }

        private void Show(UIElement content)
        {
            panel.Children.Clear();
            panel.Children.Add(content);
            // Show is also used for the step change, so the modal layer stays up while the content
            // swaps.
            presenter.ShowModalContent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            panel.Children.Clear();
            presenter.HideModalContent();
        }

        private void Fix_Click(object sender, RoutedEventArgs e)
        {
            ActionWizard wizard = new ActionWizard();
            wizard.btnClose.Click += Close_Click;
            wizard.btnCancelSettings.Click += Close_Click;
            // Move-to-bin and the other actions land in the same handler, which reads the action
            // itself from the dialog.
            wizard.MoveToBinEventHandler += Action_Chosen;
            wizard.ProcessActionEventHandler += Action_Chosen;
            Show(wizard);
        }

        private void Action_Chosen(object sender, RoutedEventArgs e)
        {
            ActionWizard wizard = (ActionWizard)sender;
            // Marked handled so the routed event goes no further up the tree.
            e.Handled = true;
            // A move with a blank folder name shows the dialog's error label and leaves the dialog
            // open, and nothing is recorded.
            if (wizard.UserSelectedAction == ActionSet.MOVETOFOLDER && wizard.txtFolderName.Text.Trim() == string.Empty)
            {
                wizard.lblMoveError.Visibility = Visibility.Visible;
                return;
            }
            UserAction = wizard.UserSelectedAction;
            DestinationFolder = wizard.txtFolderName.Text.Trim();
            // The backup flag is copied from the saved settings at this moment, not taken from the
            // dialog.
            IsBackupEnabled = Settings.Default.IsBackUpEnable;
            // The dialog is not closed here.
            if (OnProcess != null)
                OnProcess(this, EventArgs.Empty);
        }
    }
}
