/*
 * Keeps a list of chosen folders that is bound to the list view. Folders are added through a
 * folder picker, and a path already in the list is not added again. Remove deletes the selected
 * row. Process refuses an empty list with an error box. Otherwise it raises the bubbling routed
 * event, so an ancestor handler can read LstFileteredLocations and IsRetain.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DuplicateFinder.Core;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace DuplicateFinder.UserControls
{
    /// <summary>
    /// Picks folders for the CUSTOM selection: the files in them are selected, or kept with
    /// IsRetain. Select bubbles ProcessSelection to the window.
    /// </summary>
    public partial class CustomSelector : UserControl
    {
        /// <summary>
        /// One folder row; every folder added here gets IsIncludeChild set to true.
        /// </summary>
        public class FilterLocation
        {
            public string Path { get; set; }
            public bool IsIncludeChild { get; set; }
        }

        public static readonly RoutedEvent ProcessSelectionEvent = EventManager.RegisterRoutedEvent("ProcessSelection", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CustomSelector));
        public ObservableCollection<FilterLocation> LstFileteredLocations = new ObservableCollection<FilterLocation>();

        public event RoutedEventHandler ProcessSelectionEventHandler
        {
            add { AddHandler(ProcessSelectionEvent, value); }
            remove { RemoveHandler(ProcessSelectionEvent, value); }
        }

        public bool IsRetain
        {
            // IsChecked is a nullable bool, so an unchecked or indeterminate button both give
            // false.
            get { return rbRetain.IsChecked == true; }
        }

        public CustomSelector()
        {
            InitializeComponent();
            // Because the source is an ObservableCollection, the list view follows each Add and
            // Remove without a manual refresh.
            lvLocations.ItemsSource = LstFileteredLocations;
        }

        private void btnAddLocation_Click(object sender, RoutedEventArgs e)
        {
            CommonOpenFileDialog dialog = new CommonOpenFileDialog { IsFolderPicker = true };
            // A cancelled dialog adds nothing. The duplicate check is exact, case-sensitive string
            // equality on the path.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok && !LstFileteredLocations.Any(l => l.Path == dialog.FileName))
                LstFileteredLocations.Add(new FilterLocation { Path = dialog.FileName, IsIncludeChild = true });
        }

        private void btnRemoveLocation_Click(object sender, RoutedEventArgs e)
        {
            if (lvLocations.SelectedItem != null)
                LstFileteredLocations.Remove((FilterLocation)lvLocations.SelectedItem);
        }

        private void btnProcess_Click(object sender, RoutedEventArgs e)
        {
            // With no folders the event is never raised, so handlers can assume at least one
            // location.
            if (LstFileteredLocations.Count == 0)
            {
                CustomMessageBox.Show("Please add at least one folder", "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            RaiseEvent(new RoutedEventArgs(ProcessSelectionEvent));
        }
    }
}
