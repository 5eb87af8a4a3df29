/*
 * A thin wrapper that passes every message straight to the WPF MessageBox, with or without an
 * owner window, so all dialogs go through one place.
 */
using System.Windows;

namespace DuplicateFinder.Core
{
    public static class CustomMessageBox
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return MessageBox.Show(text, caption, buttons, image);
        }

        /// <summary>
        /// With an owner, the box is modal to that window.
        /// </summary>
        public static MessageBoxResult Show(Window owner, string text, string caption, MessageBoxButton buttons, MessageBoxImage image)
        {
            return MessageBox.Show(owner, text, caption, buttons, image);
        }
    }
}
