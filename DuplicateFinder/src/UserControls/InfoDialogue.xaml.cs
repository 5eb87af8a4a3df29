/*
 * On OK, the control copies the "do not show" checkbox into the application settings and persists
 * them. It then raises a bubbling routed event for the host to act on.
 */
using System.Windows;
using System.Windows.Controls;

namespace DuplicateFinder.UserControls
{
    /// <summary>
    /// Explains the music modes; OK saves "don't show again" and bubbles InfoDialogueAction.
    /// </summary>
    public partial class InfoDialogue : UserControl
    {
        public static readonly RoutedEvent InfoDialogueActionEvent = EventManager.RegisterRoutedEvent("InfoDialogueAction", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InfoDialogue));

        public event RoutedEventHandler InfoDialogueActionEventHandler
        {
            add { AddHandler(InfoDialogueActionEvent, value); }
            remove { RemoveHandler(InfoDialogueActionEvent, value); }
        }

        public InfoDialogue()
        {
            InitializeComponent();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // An unchecked or indeterminate box stores false. Save runs before the event is
            // raised, so the choice is already persisted when the host handles it.
            AppSettings.Settings.Default.DoNotShowAlert = chkDoNotShow.IsChecked == true;
            AppSettings.Settings.Default.Save();
            RaiseEvent(new RoutedEventArgs(InfoDialogueActionEvent));
        }
    }
}
